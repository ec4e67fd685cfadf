/*
 * Drives an RS-485 link over a serial port in one of two roles chosen at construction. As master
 * it frames commands and writes them to the bus; as slave it runs a read loop that reassembles
 * frames, checks their CRC16 and applies them to MainClass state: display rotation, player sync
 * command, playlist and clock offset. Every write goes through Send, which adds addresses,
 * command, length and CRC. The addressed PI_* methods build data of command code, three-byte
 * device number, arguments and a one-byte repeat counter, then send it several times 250 ms apart.
 * The slave drops copies whose counter equals the last one it accepted.
 */
using System;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Collections;
using System.Threading.Tasks;

namespace CyvoLin
{
    /// <summary>
    /// Takes the serial port, read thread, run flag, hex helper, device name and TimeDelayTx from
    /// RS232, and overrides its command methods with the RS-485 framing below.
    /// </summary>
    public class RS485_1 : RS232
    {
        /// <summary>
        /// Numbers written in the two-byte command field of a frame. Send callers and ReadEragon's
        /// switch use them as plain literals 4–9, with 9 meaning the data holds a player or game
        /// sub-command from CMD.
        /// </summary>
        private enum CMD485 : int
        {
            Requset_New_Device = 1,
            Scan_Mask = 2,
            Set_Address = 3,
            Motor_ON = 4,
            Motor_OFF = 5,
            Power_ON = 6,
            Power_OFF = 7,
            Set_Time = 8,
            CMD = 9,
        }

        /// <summary>
        /// Two-byte sub-codes placed at the start of the data of a command-9 frame. Members after
        /// an explicit value count up by one, so Set_AngleF is 18, Play 20, Next 25, START 35 and
        /// STOP 36. ReadEragon acts on 16–34 and logs any other value as an error.
        /// </summary>
        public enum CMD : int
        {
              Diagnostic_On = 0x10,
              Diagnostic_Off,
              Set_AngleF,
              Set_Angle,

              Play,
              Stop,
              Pause,
              GOTO,
              Prev,
              Next,

              /// <summary>
              /// Numbering restarts at 32, so SyncTime, PLAYLIST_SET_SYNC and PLAYLIST_SET are 32,
              /// 33 and 34, the literals ReadEragon matches.
              /// </summary>
              SyncTime = 0x20,
              PLAYLIST_SET_SYNC,
              PLAYLIST_SET,
              START,
              STOP,

              /// <summary>
              /// Continues from STOP (36), so the casino diagnostic and brightness codes are 37–39,
              /// just before the joystick block that starts at 40.
              /// </summary>
              Diagnostic_On_Casino,
              Diagnostic_Off_Casino,
              InitBrightness_Casino,

              Joysticks_UP,        //40 
              Joysticks_Down,      //41
              Joysticks_Left,      //42
              Joysticks_Right,     //43
              Joysticks_Shoot,     //44  
              Joysticks_Zoom_IN, //45
              Joysticks_Zoom_Out,//46
              Joysticks_Assemble, //47
              Joysticks_Disassemble,//48 
              
              SetCoordinate,//49

        }

  //-----------------

        byte CountRepeatSend=0;
        /// <summary>
        /// Last repeat counter ReadEragon accepted. An addressed packet whose final data byte
        /// equals it is taken as a retransmission and skipped. The master's CountRepeatSend above
        /// is a byte too, so it wraps from 255 to 0.
        /// </summary>
        byte CountRepeatReceive=0;
       
        /// <summary>
        /// First byte of every frame Send writes, and the only first byte ReadPI goes on to check.
        /// </summary>
        byte AddressMaster = 100;
        /// <summary>
        /// Second byte of every frame this class sends. Individual devices are picked by the
        /// three-byte number inside the data, not by this byte.
        /// </summary>
        byte NoAddressSlave = 0xFF;

        byte ADDRESS_485 = 0xFF; 

        /// <summary>
        /// Offsets of local UTC minus corrected master time, one per command-8 frame. It has twice
        /// CountSync485 slots, so samples can keep arriving while TimeSyncClient.FlagBuzy485 holds
        /// off processing, until the index wraps.
        /// </summary>
        TimeSpan[] Delta = new TimeSpan[TimeSyncClient.CountSync485*2] ;

        // Methods
        public RS485_1(Boolean FlagWall, string NameAddr, string NamePort, int COM_BaudRate):base( FlagWall, NameAddr, NamePort, COM_BaudRate)
        {
            ADDRESS_485 = NoAddressSlave; //Default broadcast

            // Drops the first three characters of NameAddr. ReadEragon compares the remainder with
            // the decimal device number decoded from each packet, so it has to be in that decimal
            // form, e.g. "17000".
            DeviceName = NameAddr.Substring(3);

            PortName = NamePort;
            BaudRate = COM_BaudRate;

            // Milliseconds to clock 8 packets of 2 bytes at 8 bits each. At 115200 baud that is
            // 1024 * 1000 / 115200 ≈ 8.9 ms; at 9600 baud it is about 106.7 ms.
            float tc = 1.0f / BaudRate * 8 * 2 * 8 * 1000; //8 bit * 2 byte * 8 packet
            // Added to the inherited TimeDelayTx, which ReadEragon's time-sync branch includes in
            // its transit-time estimate.
            TimeDelayTx = TimeDelayTx + tc;


            // FlagWall picks the role. True gives the master reader ReadPI, false the slave reader
            // ReadEragon. The thread is only created here, not started.
            if (FlagWall)
            {
                Console.WriteLine("MASTER");
                // Create a new Thread and specify the thread method.
                readThread = new Thread(ReadPI);
                // Sysfs GPIO value file. Writing "1" drives that pin high when the file exists.
                string path_MCU_Ready = "/sys/class/gpio/gpio7/value";

                // Any failure to reach the GPIO file is only logged, so construction carries on
                // and the port is still set up.
                try
                {
                    if (System.IO.File.Exists(path_MCU_Ready))
                    {
                        Console.WriteLine("START ON " + path_MCU_Ready);
                        System.IO.File.WriteAllText(path_MCU_Ready, "1");
                    }
                    else
                    {
                        Console.WriteLine("ERROR : START ON " + path_MCU_Ready);
                    }
                }

                catch
                {
                    Console.WriteLine("ERROR : START ON " + path_MCU_Ready);
                }
            }
            else
            {
               
                Console.WriteLine("SLAVE");
                // The slave reader parses frames that begin at the command field, unlike ReadPI,
                // which expects the two address bytes first.
                readThread = new Thread(ReadEragon);
            }

            // Create the serial port with basic settings
            _serialPort = new SerialPort();
            // 8 data bits, no parity, one stop bit and no flow control. The port is configured
            // here but not opened by the constructor.
            _serialPort.PortName = PortName;
            _serialPort.BaudRate = BaudRate;
            _serialPort.Parity = Parity.None;
            _serialPort.DataBits = 8;
            _serialPort.StopBits = StopBits.One;
            _serialPort.Handshake = Handshake.None;
            


            // Set the read/write timeouts
            _serialPort.ReadTimeout = 100;//100ms
            // With 100 ms timeouts, a Read that gets no bytes throws TimeoutException after 100
            // ms. Both read loops catch it and restart frame assembly with an empty buffer.
            _serialPort.WriteTimeout = 100;//100ms

        }

        /// <summary>
        /// Master-side reader. It gathers bytes until a frame of 8 + data-length bytes is buffered,
        /// then checks that the frame starts with AddressMaster and that its CRC matches.
        /// </summary>
        private void ReadPI()
        {
            // Runs until the inherited _continue flag is cleared. Only TimeoutException is caught
            // here, so any other exception ends the loop and the method.
            while (_continue)
            {
                try
                {
                    // Fresh buffer per frame and after each timeout. Bytes read past the end of a
                    // frame are dropped with it.
                    byte[] LIST_1 = new byte[8192 * 2]; ;
                    int Index_1 = 0;
                    // Smallest frame: two address bytes, two command bytes, two length bytes and
                    // the two-byte CRC.
                    int Packet_Lenth = 8;

                    int MaxSizeBuffer = 1024;
                    while (_continue)//Read packet RS485
                    {
                        byte[] LIST_2 = new byte[2048];
                        // Blocks for up to ReadTimeout and returns however many bytes have
                        // arrived, up to 2048.
                        int numBytes = _serialPort.Read(LIST_2, 0, LIST_2.Length);
                        Array.Copy(LIST_2, 0, LIST_1, Index_1, numBytes);

                        Index_1 = Index_1 + numBytes;

                        // Once the 8-byte minimum is buffered, the two-byte length field at offset
                        // 4 is added to the expected size: a length of 2 makes the target 10
                        // bytes.
                        if ((Index_1 >= Packet_Lenth))
                        {

                            Packet_Lenth = Convert.ToUInt16(Packet_Lenth + BitConverter.ToUInt16(LIST_1, 4));

                            // A declared size above 1024 sets the target to 0. Collection then
                            // stops at once, and the length check below rejects the frame.
                            if (Packet_Lenth > MaxSizeBuffer)
                            {
                                Packet_Lenth = 0;
                            }
                        }

                        // Leaves the read loop as soon as the buffer holds at least the expected
                        // number of bytes.
                        if (Packet_Lenth <= Index_1)
                        {
                            break;
                        }

                        // Short pause between partial reads so more bytes can arrive before the
                        // next Read.
                        System.Threading.Thread.Sleep(10);

                    }

                    // Only frames whose first byte is AddressMaster (100) are looked at further.
                    if (LIST_1[0] == AddressMaster)
                    {
                        byte[] addr = new byte[4];
                        byte CMD_485 = LIST_1[1];
                        UInt16 cnt;
                        UInt16 cnt_data;

                        string CRC;

                        // Command at offset 2 and data length at offset 4, in BitConverter byte
                        // order, as Send writes them.
                        cnt = BitConverter.ToUInt16(LIST_1, 0 + 2);
                        cnt_data = BitConverter.ToUInt16(LIST_1, 4);
                        // Keeps the CRC read inside the received bytes. A short frame makes the
                        // outer loop start over with a new buffer.
                        if (cnt_data + 8 > Index_1)
                        {
                            continue;
                        }
                        // CRC follows the data at offset 6 + length. It is compared as "x2" hex
                        // text of the two UInt16 values, so equal numbers give equal strings.
                        CRC = BitConverter.ToUInt16(LIST_1, cnt_data + 0 + 4 + 2).ToString("x2");

                        byte[] list_crc = new byte[cnt_data + 4];

                        // CRC input is command, length and data (length + 4 bytes from offset 2),
                        // leaving out the address bytes, the same span Send hashes.
                        Array.Copy(LIST_1, 2, list_crc, 0, cnt_data + 4);

                        if (Crc16.ComputeChecksum(list_crc).ToString("x2") == CRC)
                        {
                        }

                    }

                }
                catch (TimeoutException) { }


            }
        }
        /// <summary>
        /// Slave-side reader. Frames here are laid out as [command 2][length 2][data][CRC 2], which
        /// is Send's frame without its two address bytes, for a total of 6 + length bytes.
        /// </summary>
        private void ReadEragon()
        {
            try
            {
            // The outer try stops the method on any exception that escapes the inner handler; the
            // inner catch below already absorbs timeouts and parse errors per frame.
            while (_continue)
            { 
                try
                {
                    string Name_Slave="";
                    byte[] LIST_1 = new byte[1024 * 1]; ;
                    int Index_1 = 0;
                    // Command, length and CRC. The length field is added to this base once per
                    // frame, while Flag_New_Packet is still set.
                    int Packet_Lenth = 6;

                    // A declared total above 512 sets the target to 0, so assembly stops at once
                    // and the CRC check decides what happens to the bytes.
                    int MaxSizeBuffer = 512;

                    // Keeps the length from being added twice: a length of 8 gives a target of 6 +
                    // 8 = 14 bytes.
                    bool Flag_New_Packet = true;
                    while (_continue)//Read packet RS485
                    {
                        byte[] LIST_2 = new byte[1024];

                        // No pause between reads. Read blocks until data or the 100 ms timeout,
                        // and the resulting exception lands in the catch below, which discards the
                        // partial frame.
                        int numBytes = _serialPort.Read(LIST_2, 0, LIST_2.Length);
                        Array.Copy(LIST_2, 0, LIST_1, Index_1, numBytes);

                        Index_1 = Index_1 + numBytes;

                        if ((Index_1 >= Packet_Lenth) && (Flag_New_Packet))
                        {
                            Flag_New_Packet = false;
                            Packet_Lenth = Convert.ToUInt16(Packet_Lenth + BitConverter.ToUInt16(LIST_1, 0 + 2));

                            if (Packet_Lenth > MaxSizeBuffer)
                            {
                                Packet_Lenth = 0;
                            }
                        }

                        // Stops as soon as the declared frame size, or more, is buffered. Extra
                        // bytes stay in the buffer and are dropped with it.
                        if (Packet_Lenth <= Index_1)
                        {
                            break;
                        }

                    }
               

                    byte addr= LIST_1[1];
                    UInt16 cnt;
                    UInt16 cnt_data;

                    string CRC;

                    // cnt is the frame command (4–9 in CMD485 numbering) and cnt_data the data
                    // length.
                    cnt = BitConverter.ToUInt16(LIST_1, 0 );
                    cnt_data = BitConverter.ToUInt16(LIST_1, 0 + 2);
                    // CRC sits right after the data, at offset 4 + length.
                    CRC = BitConverter.ToUInt16(LIST_1, 0 + 4 + cnt_data).ToString("x2");

                    // Holds the three-byte device number, which addressed packets carry at
                    // LIST_1[6..8].
                    byte[] ADDR = new byte[3];
                    byte[] list_crc = new byte[cnt_data + 4];
                    

                    // Checksum covers command, length and data, i.e. the first length + 4 bytes.
                    Array.Copy(LIST_1, 0, list_crc, 0, cnt_data + 4);

                    // A frame with a bad CRC is ignored without a message, and the loop starts on
                    // the next frame.
                    if (Crc16.ComputeChecksum(list_crc).ToString("x2") == CRC)
                    {
                        // The first valid frame marks the link connected and calls
                        // SetAlarm_ON(1000) once. Later frames skip this.
                        if (Flag485Connect==false)
                        {
                            Flag485Connect = true;
                            MainClass.Display.SetAlarm_ON(1000);
                        }


                        // The first valid frame consumes a pending FlagNTP_CRM. In Mode 0 the
                        // network NTP client is switched off; the flag is cleared in any mode.
                        if (FlagNTP_CRM == true)
                        {
                            if (MainClass.Mode==0)
                                {
                                 MainClass.Network_NTP_Client_OFF();
                                }
                            FlagNTP_CRM = false;
                        }
                        switch(cnt)
                        {
                             case 9://CMD Player
                            // Sub-command is the first two data bytes. In addressed packets the
                            // data goes on with the device number at LIST_1[6], the argument at
                            // LIST_1[9] and the repeat counter as the last data byte.
                            UInt16 CMD_Pl = BitConverter.ToUInt16(LIST_1, 4);
                            switch (CMD_Pl)
                            {

                               // Diagnostic on and off carry no device number or counter, so every
                               // slave acts. The FlagDiagnostic test turns the three copies into
                               // one change, and nothing changes while MainClass.flagLowSpeed is
                               // set.
                               case 16: //diagnostic ON 
                                    if ((MainClass.flagLowSpeed == false) && (FlagDiagnostic == false))
                                    {
                                        FlagDiagnostic = true;                                   
                                        MainClass.DiagnosticSetPlaylist();

                                    }
                                 Console.WriteLine("485 Diagnostic_On");
                                break;

                              case 17: //diagnostic OFF 
                                if ((MainClass.flagLowSpeed == false) && (FlagDiagnostic == true))
                                {
                                    FlagDiagnostic = false;
                                    // Returns to the normal playlist only when diagnostic mode was
                                    // on.
                                    MainClass.SetModePlaylist();

                                }
                                Console.WriteLine("485 Diagnostic_Off");
                                break;


                            // Relative rotation. The data is 8 bytes (code, number, angle,
                            // counter), so the signed angle is at LIST_1[9] and the counter at
                            // LIST_1[11].
                            case 18: //Set AngleF  
                                Array.Copy(LIST_1, 6, ADDR, 0, 3);
                                // Rebuilds the number from three big-endian bytes. 00 42 68
                                // becomes "00004268", which is 0x4268, compared as "17000".
                                Name_Slave = "00" + ADDR[0].ToString("x2") + ADDR[1].ToString("x2") + ADDR[2].ToString("x2");
                                Name_Slave = System.Convert.ToUInt32(Name_Slave,16).ToString();
                                byte rec = LIST_1[11];
                                // Here the counter is checked after the name is decoded; case 19
                                // checks it first. In both cases the counter is stored before the
                                // name test, so a packet for another device still updates it.
                                if (rec == CountRepeatReceive)
                                {
                                    break;
                                }
                                else
                                {
                                    CountRepeatReceive = rec;
                                }

                                // "0" comes from an all-zero number and addresses every slave.
                                if (Name_Slave == DeviceName || Name_Slave == "0")
                                {
                                    short val = BitConverter.ToInt16(LIST_1, 9);
                                    // Adds the signed value to the current angle: an angle of 90
                                    // and a value of -30 rotate to 60.
                                    int ang = MainClass.Display.Angle + Convert.ToInt32(val);
                                    MainClass.Display.Rotation(ang);
                                    Console.WriteLine("485 Set_AngleF");
                                }
                                else
                                {
                                    Console.WriteLine("Error Name 485: Set_AngleF");

                                }

                                break;

                            case 19: //Set Angle                                   
                                    
                                rec = LIST_1[11];//1-repeat schet
                                if (rec == CountRepeatReceive)
                                {
                                        break;
                                }
                                else
                                {
                                    CountRepeatReceive = rec;
                                }
                                Array.Copy(LIST_1, 6, ADDR, 0, 3);
                                Name_Slave = "00" + ADDR[0].ToString("x2") + ADDR[1].ToString("x2") + ADDR[2].ToString("x2");
                                Name_Slave = System.Convert.ToUInt32(Name_Slave, 16).ToString();
                                if (Name_Slave == DeviceName || Name_Slave == "0")
                                {
                                    // Absolute angle. The signed 16-bit value becomes the new
                                    // rotation as it is.
                                    int val = Convert.ToInt32(BitConverter.ToInt16(LIST_1, 9));
                                          
                                    MainClass.Display.Rotation(val);
                                    Console.WriteLine("485 Set_Angle");
                                }
                                else
                                {
                                    Console.WriteLine("Error Name 485: Set_Angle");

                                }


                                break;

                            case 20: //Play
                            case 21: //Stop
                            case 22: //Pause
                            case 23: //GOTO
                            case 24: //Prev
                            case 25: //Next
                            case 32: //SyncTime
                            case 33: //PLAYLIST_SET_SYNC
                            case 34: //PLAYLIST_SET    
                            // Every sub-command below has data of code(2) + number(3) + time(4) +
                            // payload + counter(1), so the payload is cnt_data - 10 bytes starting
                            // at LIST_1[13]. Any exception, such as a negative payload size from
                            // too short a packet, is swallowed by the empty catch.
                            try
                            {
                                // Counter is the last data byte, so its position depends on the
                                // payload: 11 data bytes put it at LIST_1[14]. break here leaves
                                // the sub-command switch without acting.
                                rec = LIST_1[cnt_data + 4 - 1];//1-repeat schet
                                if (rec == CountRepeatReceive)
                                {
                                    break;
                                }
                                else
                                {
                                    CountRepeatReceive = rec;
                                }
                                Array.Copy(LIST_1, 6, ADDR, 0, 3);
                                Name_Slave = "00" + ADDR[0].ToString("x2") + ADDR[1].ToString("x2") + ADDR[2].ToString("x2");
                                Name_Slave = System.Convert.ToUInt32(Name_Slave, 16).ToString();
                                // Same broadcast rule as the angle commands: the packet's number
                                // must equal DeviceName or be all zero.
                                if (Name_Slave == DeviceName || Name_Slave == "0")
                                {
                                        // Four-byte time at LIST_1[9]. The master sends UTC
                                        // seconds since midnight plus 2, or a value its caller
                                        // supplied.
                                        int val_time = BitConverter.ToInt32(LIST_1, 9);

                                        switch (CMD_Pl)
                                        {
                                            // Plain player commands set code 2102 and the command
                                            // text in CMD_SYNC.data. Their time is attached after
                                            // this switch.
                                            case 20: MainClass.CMD_SYNC.code = 2102; MainClass.CMD_SYNC.data = "play"; break;
                                            case 21: MainClass.CMD_SYNC.code = 2102; MainClass.CMD_SYNC.data = "stop"; break;
                                            case 22: MainClass.CMD_SYNC.code = 2102; MainClass.CMD_SYNC.data = "pause"; break;
                                            case 24: MainClass.CMD_SYNC.code = 2102; MainClass.CMD_SYNC.data = "prev"; break;
                                            case 25: MainClass.CMD_SYNC.code = 2102; MainClass.CMD_SYNC.data = "next"; break;
                                            // SyncTime also resets MainClass.TIME_SYNC to 0.
                                            case 32: MainClass.CMD_SYNC.code = 2102; MainClass.CMD_SYNC.data = "SyncTime"; MainClass.TIME_SYNC = 0; break;
                                            case 23:
                                                // GOTO payload is UTF-8 text appended to "goto ": a
                                                // payload of "5" gives "goto 5".
                                                byte[] val_goto = new byte[cnt_data - 10];
                                                Array.Copy(LIST_1, 13, val_goto, 0, cnt_data - 10);
                                                string text_goto = System.Text.Encoding.UTF8.GetString(val_goto);
                                                MainClass.CMD_SYNC.code = 2102;
                                                MainClass.CMD_SYNC.data = "goto " + text_goto; break;

                                            // Synchronised playlist: keeps CMD_SYNC.code at 2014,
                                            // stores and persists the name, applies it through
                                            // MainClass.PlayerSetPlaylist and then sets
                                            // FlagSkipSetPlaylist.
                                            case 33:
                                                MainClass.CMD_SYNC.code = 2014;

                                                byte[] val_pls = new byte[cnt_data - 10];
                                                Array.Copy(LIST_1, 13, val_pls, 0, cnt_data - 10);
                                                string name_pls = System.Text.Encoding.UTF8.GetString(val_pls);
                                                MainClass.CMD_SYNC.data = name_pls;

                                                MainClass.SettingLocal.PlaylistName = name_pls;
                                                MainClass.SettingLocal.SaveSettingLocal("PlaylistName", name_pls);
                                              
                                                

                                                MainClass.PlayerSetPlaylist();
                                                MainClass.FlagSkipSetPlaylist = true;



                                                MainClass.CMD_SYNC.Time = System.Convert.ToInt64(val_time); break;
                                            // Immediate playlist: CMD_SYNC.code becomes 0 and the
                                            // playlist is loaded and started right here.
                                            case 34:
                                                MainClass.CMD_SYNC.code = 0;

                                                byte[] val_pls_2 = new byte[cnt_data - 10];
                                                Array.Copy(LIST_1, 13, val_pls_2, 0, cnt_data - 10);
                                                string name_pls_2 = System.Text.Encoding.UTF8.GetString(val_pls_2);
                                                MainClass.CMD_SYNC.data = name_pls_2;

                                                if (MainClass.PlayList.SetPlayList(name_pls_2,MainClass.SettingLocal.FilePathForPlaylist, MainClass.SettingLocal.FilePathForMedia, MainClass.VLC, true))
                                                {

                                                    // Last valid index of PlayList.ListForPlay.
                                                    MainClass.CountMediaPlay = PlayList.ListForPlay.Length - 1;
                                                    // Restarts VLC at item 1 and waits 500 ms before
                                                    // turning the display on and starting the blink.
                                                    MainClass.VLC.Send("goto 1");
                                                    MainClass.VLC.Send("play");
                                                    Thread.Sleep(500);
                                                    MainClass.Display.Display_OFF = false;
                                                    MainClass.Display.BlinkOn();
                                                    // Task.Run keeps the memory cleanup off this read
                                                    // thread, so the loop goes back to reading at once.
                                                    Task.Run(() => { MainClass.ClearRAM_MEMORY(2000); });

                                                }
                                                else
                                                {
                                                    // If the playlist cannot be loaded, the default logo
                                                    // file from the notification settings is played
                                                    // instead.
                                                    MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Logo.Default, NotificationType.Default));
                                                }

                                                // The name is saved whether or not the playlist
                                                // loaded.
                                                MainClass.SettingLocal.PlaylistName = name_pls_2;
                                                MainClass.SettingLocal.SaveSettingLocal("PlaylistName", name_pls_2);

                                                break;
                                            default: MainClass.CMD_SYNC.data = "1"; break;

                                        }
                                    // Sets Time for every accepted sub-command, including case 33,
                                    // which already set it.
                                    MainClass.CMD_SYNC.Time = System.Convert.ToInt64(val_time);

                                    Console.WriteLine("485 CMD Player send = " + MainClass.CMD_SYNC.data);

                                }
                                else
                                {
                                    Console.WriteLine("Error Name 485: CMD Player");
                                }
                            }
                            catch
                            { 
                            }


                            break;

                                // Sub-codes outside 16–34, such as the casino and joystick codes,
                                // end up here and are only logged.
                                default:
                                    Console.WriteLine("CMD 485 = " + CMD_Pl + " - Error");
                                    break;
                          }
                            break;

                        // Motor and power frames from the master carry no data and are only logged
                        // here.
                        case 4: //Motor ON
                            Console.WriteLine("MOTOR - ON");
                            break;

                        case 5: //Motor OFF
                            Console.WriteLine("MOTOR - OFF");
                            break;

                        case 6: //Power ON
                            Console.WriteLine("POWER - ON");
                            break;

                        case 7: //Power OFF
                            Console.WriteLine("POWER - OFF");
                            break;

                        // Time sync. The data is the master's timestamp as an 8-byte double. A
                        // transit delay estimated from the frame's bits is added before the offset
                        // is stored.
                        case 8: //SyncTimeForDevice
                            // The first sample of a run clears TimeSyncClient.SetTimeNTP.
                            if (CountSetTime == 0)
                            {
                                TimeSyncClient.SetTimeNTP = false;
                            }


                            // list_data is the whole frame, command through CRC (length + 6
                            // bytes); list_40 is just the data.
                            byte[] list_data = new byte[cnt_data + 6];
                            byte[] list_40 = new byte[(int)(cnt_data)];

                            Array.Copy(LIST_1, 4, list_40, 0, (int)(cnt_data));
                            Array.Copy(LIST_1, 0, list_data, 0, (int)(cnt_data + 6));

                          

                            // The master sends the bytes of
                            // ConvertToUnixTimestamp(DateTime.UtcNow), so both ends must agree on
                            // this 8-byte double layout.
                            double dd =BitConverter.ToDouble(list_40, 0);

                            

                            //***************
                            BitArray _BitArray = new BitArray(list_data);

                            // Counts the 1 bits over the whole frame for the delay estimate.
                            int CountBit = 0;
                            for (int i = 0; i < _BitArray.Length; i++)
                            {
                                if (_BitArray[i] == true)
                                {
                                    CountBit = CountBit + 1;

                                }
                            }

                            // Weighted transit estimate: 2.25 per 1 bit, 1.125 per 0 bit, plus
                            // TimeDelayTx. A 14-byte frame (112 bits) with 40 ones gives 90 + 81 =
                            // 171, plus TimeDelayTx.
                            float tc = CountBit * 2.25f + (_BitArray.Length - CountBit) * 1.125f + TimeDelayTx ;
                            // Adding 0.5 before Convert.ToInt32, which rounds to the nearest whole
                            // number, turns an estimate of 171.4 into 172.
                            dd = dd + Convert.ToInt32(tc + 0.5f);

                            //***************
                            DateTime datetime = MainClass.ConvertFromUnixTimestamp(dd);
                            DateTime dd1=DateTime.UtcNow;

                            // Wraps the sample index once the array is full and clears
                            // FlagBuzy485, so a run held off by the busy flag starts over instead
                            // of writing past the end.
                            if (CountSetTime > Delta.Length-1)
                            {
                                CountSetTime = 0;
                                TimeSyncClient.FlagBuzy485 = false;
                            }


                            // Local UTC minus corrected master time: a positive value means this
                            // device runs ahead.
                            Delta[CountSetTime] = DateTime.UtcNow - datetime;
                            CountSetTime = CountSetTime + 1;
                            // Marks the 485 time as received both for TimeSyncClient and for
                            // MainClass.
                            TimeSyncClient.SetTime485 = true;
                            MainClass.SetTime485_OK = true;
                            // After CountSync485 samples, and only when TimeSyncClient is not
                            // busy, the whole Delta array goes to SyncSetTime485. The run counter
                            // then restarts.
                            if ((CountSetTime >= TimeSyncClient.CountSync485) && (TimeSyncClient.FlagBuzy485 == false))
                            {
                                TimeSyncClient.SyncSetTime485(Delta);

                                // Flag485Sync is set only if SetTime485 is still true after
                                // SyncSetTime485 has run.
                                if (TimeSyncClient.SetTime485 == true)
                                {
                                    Flag485Sync = true;

                                }
                                CountSetTime = 0;
                            }

                            break;

                  

                        default:
                            break;


                    }
                   

                    }

                }
                catch
                {
                }


            }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds one frame: [AddrMaster][AddrSlave][CMD 2][count 2][count data bytes][CRC16 2],
        /// with multi-byte fields in BitConverter byte order. Data must hold at least count bytes:
        /// extra bytes are cut off, and fewer make the CRC copy below throw before anything is
        /// written.
        /// </summary>
        public void Send(byte AddrMaster, byte AddrSlave, UInt16 count, UInt16 CMD, byte[] Data)
        {
            string str = "";

            str = AddrMaster.ToString("x2"); //Adderss Master
            str = str + AddrSlave.ToString("x2"); //Address Slave this

            // CMD here is the UInt16 parameter, which hides the CMD enum inside this method.
            byte[] LIST_1 = BitConverter.GetBytes(CMD);
            str = str + LIST_1[0].ToString("x2") + LIST_1[1].ToString("x2");

            LIST_1 = BitConverter.GetBytes(count);
            str = str + LIST_1[0].ToString("x2") + LIST_1[1].ToString("x2") ;

            Int16 count_dt=0;

            // With null Data only the six header bytes go into the string, which is consistent
            // when count is 0.
            if (Data!=null)
                 foreach (byte s in Data)
                 {
                     str += s.ToString("x2");
                     count_dt++;
                     // Stops after count bytes even when Data is longer.
                     if (count_dt == count)
                     {
                         break;
                     }
                 }

            // The frame is assembled as hex text and converted back to bytes with the inherited
            // StringToByteArray.
            byte[] lst = StringToByteArray(str);

            byte[] dt1 = new byte[count + 4];
            // Skips the two address bytes, so the CRC covers command, count and data: count 8
            // hashes 12 bytes.
            Array.Copy(lst, 2, dt1, 0, count + 4);

            LIST_1 = BitConverter.GetBytes(Crc16.ComputeChecksum(dt1));

            // With the CRC appended the frame is count + 8 bytes long, the size ReadPI expects.
            str = str + LIST_1[0].ToString("x2") + LIST_1[1].ToString("x2");
            if (FlagLog == true)
            {
                Console.WriteLine("SendByte = " + str);
            }

            // Write errors, including the 100 ms write timeout, are swallowed, so callers cannot
            // tell whether a frame went out.
            try
            {
                byte[] lst_2 = StringToByteArray(str);

                _serialPort.Write(lst_2, 0, lst_2.Length);
            }
            catch
            {
                
            }
        }

        //---COMMANDS
        public override void PI_Motor_On()
        {
            // Wraps the broadcast name in an array and delegates to the array overload.
            string[] str = { DeviceName_Broadcast };
            PI_Motor_On(str);


        }

        public override void PI_Motor_On(string[] Name)
        {
            // Pauses MainClass.TimerWallSet_Time while sending, with a 400 ms wait after disabling
            // it. The timer is re-enabled at the end only if this method turned it off.
            bool StoppedWallTimer = false;
                   
                if (MainClass.TimerWallSet_Time.Enabled)
                {
                MainClass.TimerWallSet_Time.Enabled = false;
                StoppedWallTimer = true;
                Thread.Sleep(400);
            }

                    // Command 4 with no data, sent three times 250 ms apart to slave address 0xFF.
                    // ReadEragon only logs it.
                    Send(AddressMaster, NoAddressSlave, 0, 4, null);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, 0, 4, null);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, 0, 4, null);
                    System.Threading.Thread.Sleep(250);


            if (StoppedWallTimer)
            { MainClass.TimerWallSet_Time.Enabled = true; }

        }

        public override void PI_Motor_Off()
        {
            string[] str = { DeviceName_Broadcast };
            PI_Motor_Off(str);
        }

        public override void PI_Motor_Off(string[] Name)
        {
            bool StoppedWallTimer = false;
            if (MainClass.TimerWallSet_Time.Enabled)
            {
                MainClass.TimerWallSet_Time.Enabled = false;
                StoppedWallTimer = true;
                Thread.Sleep(400);
            }
                    // Command 5 with no data, in the same three-send pattern.
                    Send(AddressMaster, NoAddressSlave, 0, 5, null);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, 0, 5, null);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, 0, 5, null);
                    System.Threading.Thread.Sleep(250);

            if (StoppedWallTimer)
            { MainClass.TimerWallSet_Time.Enabled = true; }

        }

        public override void PI_Power_On()
        {
            string[] str = { DeviceName_Broadcast };
            PI_Power_On(str);
        }

        public override void PI_Power_On(string[] Name)
        {
            bool StoppedWallTimer = false;
            if (MainClass.TimerWallSet_Time.Enabled)
            {
                MainClass.TimerWallSet_Time.Enabled = false;
                StoppedWallTimer = true;
                Thread.Sleep(400);
            }
                    // Command 6 with no data, three sends.
                    Send(AddressMaster, NoAddressSlave, 0, 6, null);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, 0, 6, null);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, 0, 6, null);
                    System.Threading.Thread.Sleep(250);

            if (StoppedWallTimer)
            { MainClass.TimerWallSet_Time.Enabled = true; }

        }

        public override void PI_Diagnostic_On()
        {
            string[] str = { DeviceName_Broadcast };
            PI_Diagnostic_On(str);
        }

        public override void PI_Diagnostic_On(string[] Name)
        {
                      bool StoppedWallTimer= false;
            if (MainClass.TimerWallSet_Time.Enabled)
            {
                MainClass.TimerWallSet_Time.Enabled = false;
                StoppedWallTimer = true;
                Thread.Sleep(400);
            }

                    // The data is only the two-byte code 16, with no device number or counter, so
                    // every slave acts. The slave's FlagDiagnostic check absorbs the repeats.
                    byte[] LIST_1 = BitConverter.GetBytes((UInt16)CMD.Diagnostic_On);
                    Send(AddressMaster, NoAddressSlave, (UInt16)LIST_1.Length, 9, LIST_1);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)LIST_1.Length, 9, LIST_1);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)LIST_1.Length, 9, LIST_1);
                    System.Threading.Thread.Sleep(250);

            if (StoppedWallTimer)
            { MainClass.TimerWallSet_Time.Enabled = true; }
        }

        public override void PI_Diagnostic_Off()
        {
            string[] str = { DeviceName_Broadcast };
            PI_Diagnostic_Off(str);
        }

        public override void PI_Diagnostic_Off(string[] Name)
        {
              bool StoppedWallTimer = false;
            if (MainClass.TimerWallSet_Time.Enabled)
            {
                MainClass.TimerWallSet_Time.Enabled = false;
                StoppedWallTimer = true;
                Thread.Sleep(400);
            }

                    // Code 17 in the same two-byte layout.
                    byte[] LIST_1 = BitConverter.GetBytes((UInt16)CMD.Diagnostic_Off);
                    Send(AddressMaster, NoAddressSlave, (UInt16)LIST_1.Length, 9, LIST_1);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)LIST_1.Length, 9, LIST_1);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)LIST_1.Length, 9, LIST_1);
                    System.Threading.Thread.Sleep(250);

            if (StoppedWallTimer)
            { MainClass.TimerWallSet_Time.Enabled = true; }
        }

        public override void PI_Power_Off()
        {
            string[] str = { DeviceName_Broadcast };
            PI_Power_Off(str);
        }

        public override void PI_Power_Off(string[] Name)
        {
             bool StoppedWallTimer = false;
            if (MainClass.TimerWallSet_Time.Enabled)
            {
                MainClass.TimerWallSet_Time.Enabled = false;
                StoppedWallTimer = true;
                Thread.Sleep(400);
            }
                    // Command 7 with no data, three sends.
                    Send(AddressMaster, NoAddressSlave, 0, 7, null);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, 0, 7, null);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, 0, 7, null);
                    System.Threading.Thread.Sleep(250);

            if (StoppedWallTimer)
            { MainClass.TimerWallSet_Time.Enabled = true; }

        }

        public override void PI_Set_Diff_AngleF(string Name, int Angle)
        {
                      bool StoppedWallTimer = false;
            if (MainClass.TimerWallSet_Time.Enabled)
            {
                MainClass.TimerWallSet_Time.Enabled = false;
                StoppedWallTimer = true;
                Thread.Sleep(400);
            }

            {
                try
                {
                    // Name must be a decimal number. Anything else throws here, and the catch logs
                    // it without sending.
                    uint deviceNumber = Convert.ToUInt32(Name); 

                    byte[] Cmd = BitConverter.GetBytes((UInt16)CMD.Set_AngleF);
                    // Convert.ToInt16 throws OverflowException outside -32768..32767, which also
                    // skips the send.
                    byte[] AngleData = BitConverter.GetBytes(Convert.ToInt16(Angle));
                    // x6 pads to six hex digits, so 17000 becomes "004268", bytes 00 42 68. A
                    // number above 0xFFFFFF gives more than three bytes, and only the first three
                    // are copied below.
                    byte[] number = StringToByteArray(deviceNumber.ToString("x6"));//name

                    // Data: code(2) + number(3) + angle(2) + counter(1) = 8 bytes, matching
                    // ReadEragon's offsets 4, 6, 9 and 11.
                    byte[] Packet = new byte[(Cmd.Length + AngleData.Length + 3) + 1];//CR

                    // An all-zero number is the broadcast target that ReadEragon decodes as "0".
                    Boolean flag_broad = true;
                    for (int i = 0; i < number.Length; i++)
                    {
                        if (number[i] != 0)
                        {
                              flag_broad = false;
                        }
                    }

                    if (flag_broad == true)
                    {
                        number = new byte[3];
                        Array.Clear(number, 0, number.Length);
                    }



                    Array.Copy(Cmd, Packet, Cmd.Length);
                    Array.Copy(number, 0,Packet, Cmd.Length, 3);
                    Array.Copy(AngleData, 0, Packet, Cmd.Length + 3, AngleData.Length);

                    // Incremented once per call, so all three copies share one value and the slave
                    // applies the command once. The byte wraps from 255 to 0.
                    CountRepeatSend++;
                    Packet[Packet.Length - 1] = CountRepeatSend;//1 byte

                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);

                }
                catch
                {
                    Console.WriteLine("Error 485: Set AngleF");
                }

            }

            if (StoppedWallTimer)
            { MainClass.TimerWallSet_Time.Enabled = true; }
        }

        public override void PI_Set_Diff_Angle(string Name, int Angle)
        {
                      bool StoppedWallTimer = false;
            if (MainClass.TimerWallSet_Time.Enabled)
            {
                MainClass.TimerWallSet_Time.Enabled = false;
                StoppedWallTimer = true;
                Thread.Sleep(400);
            }


            {
                try
                {
                    uint deviceNumber = Convert.ToUInt32(Name);

                    // Same packet as PI_Set_Diff_AngleF but with code 19, which the slave applies
                    // as an absolute angle.
                    byte[] Cmd = BitConverter.GetBytes((UInt16)CMD.Set_Angle);
                    byte[] AngleData = BitConverter.GetBytes(Convert.ToInt16(Angle));
                    byte[] number = StringToByteArray(deviceNumber.ToString("x6"));//name

                    byte[] Packet = new byte[(Cmd.Length + AngleData.Length + 3) + 1];//CR

                    Boolean flag_broad = true;
                    for (int i = 0; i < number.Length; i++)
                    {
                        if (number[i] != 0)
                        {
                              flag_broad = false;
                        }
                    }

                    if (flag_broad == true)
                    {
                        number = new byte[3];
                        Array.Clear(number, 0, number.Length);
                    }



                    Array.Copy(Cmd, Packet, Cmd.Length);
                    Array.Copy(number, 0,Packet, Cmd.Length, 3);
                    Array.Copy(AngleData, 0, Packet, Cmd.Length + 3, AngleData.Length);

                    CountRepeatSend++;
                    Packet[Packet.Length - 1] = CountRepeatSend;//1 byte

                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);

                }
                catch
                {
                    Console.WriteLine("Error 485: Set Angle");
                }



            }

            if (StoppedWallTimer)
            { MainClass.TimerWallSet_Time.Enabled = true; }
        }

        /// <summary>
        /// Both array overloads pass "0", so the command goes to every slave as the all-zero
        /// number.
        /// </summary>
        public override void PI_Send_Player_CMD(string[] Name, int code, string CMD_Send, int TimeForSync)
        {
            string str = "0";
            PI_Send_Player_CMD(str, code, CMD_Send, TimeForSync);
        }

        public override void PI_Send_Player_CMD(string[] Name, int code, string CMD_Send)
        {
            string str = "0";
            PI_Send_Player_CMD(str, code, CMD_Send);
        }

        public override void PI_Send_Player_CMD(string Name, int code, string CMD_Send)
        {
            // A time of 0 tells the main overload to choose the start time itself.
            PI_Send_Player_CMD(Name, code, CMD_Send, 0);

        }

        public override void PI_Send_Player_CMD(string Name, int code, string CMD_Send, int TimeForSync)
        {
                 bool StoppedWallTimer = false;
            if (MainClass.TimerWallSet_Time.Enabled)
            {
                MainClass.TimerWallSet_Time.Enabled = false;
                StoppedWallTimer = true;
                Thread.Sleep(400);
            }

            {
                try
                {
                    byte[] CMD_FOR_SLAVE = new byte[1];
                    // An empty name falls back to device 17000.
                    if (Name == "") { Name = "17000"; };
                    uint deviceNumber = Convert.ToUInt32(Name);

                    byte[] list_dt = new byte[1];
                    int  Size_list_send = 0;


                    // CMD_SYNC.data is set before the code check, so it changes even when the
                    // method returns early.
                    MainClass.CMD_SYNC.data = CMD_Send;

                    // Only codes 2014 (playlist) and 2102 (player command) are sent. This early
                    // return skips the end of the method, so it restores the wall timer itself.
                    if (code != 2014 && code != 2102)
                    {
                        if (StoppedWallTimer)
                        { MainClass.TimerWallSet_Time.Enabled = true; }
                        return;
                    }

                    if (code == 2014)
                    {
                        MainClass.CMD_SYNC.code = 2014;//playlist
                        {
                            // Broadcast ("0") uses the synchronised variant and keeps
                            // CMD_SYNC.code at 2014; a named device gets PLAYLIST_SET.
                            if (Name == "0")
                            {
                                CMD_FOR_SLAVE = BitConverter.GetBytes((UInt16)CMD.PLAYLIST_SET_SYNC);
                            }
                            else
                            {
                                CMD_FOR_SLAVE = BitConverter.GetBytes((UInt16)CMD.PLAYLIST_SET);
                                MainClass.CMD_SYNC.code = 0;//no send
                            }

                            // Playlist name goes as a UTF-8 payload after the time field.
                            list_dt = System.Text.Encoding.UTF8.GetBytes(CMD_Send);
                            Size_list_send = list_dt.Length;
                        }

                        

                    }

                    if (code == 2102)
                    {
                        MainClass.CMD_SYNC.code = 2102;
                        // The first word picks the code. For goto the second word is the payload,
                        // so "goto 5" sends "5"; a goto without a second word throws and ends in
                        // the catch.
                        string[] words = CMD_Send.Split(' ').ToArray();
                        switch (words[0])
                        {
                            case "play": CMD_FOR_SLAVE = BitConverter.GetBytes((UInt16)CMD.Play); break;
                            case "stop": CMD_FOR_SLAVE = BitConverter.GetBytes((UInt16)CMD.Stop); break;
                            case "pause": CMD_FOR_SLAVE = BitConverter.GetBytes((UInt16)CMD.Pause); break;
                            case "prev": CMD_FOR_SLAVE = BitConverter.GetBytes((UInt16)CMD.Prev); break;
                            case "next": CMD_FOR_SLAVE = BitConverter.GetBytes((UInt16)CMD.Next); break;
                            case "SyncTime": CMD_FOR_SLAVE = BitConverter.GetBytes((UInt16)CMD.SyncTime); break;
                            case "goto":
                                CMD_FOR_SLAVE = BitConverter.GetBytes((UInt16)CMD.GOTO);

                                list_dt = System.Text.Encoding.UTF8.GetBytes(words[1]);
                                Size_list_send = list_dt.Length;
                                break;



                        }

                    }

                    // Waits until the current second is within its first 100 ms, so the
                    // whole-second time computed next falls near the start of a second.
                    while (DateTime.Now.Millisecond > 100)
                    {
                        Thread.Sleep(10);
                    }

                   

                    DateTime dt = DateTime.UtcNow;

                    int SendTime = 0;
                    if (TimeForSync == 0)
                    {
                        // Default start is UTC seconds since midnight plus 2: at 13:05:07 it is
                        // 46800 + 300 + 7 + 2 = 47109. The five sends below take at least 1.25 s,
                        // less than that 2 s lead.
                        SendTime = dt.Hour * 3600 + dt.Minute * 60 + dt.Second + 2;
                    }
                    else
                    { SendTime = TimeForSync; }

                    // Stored locally as well as sent, so for code 2102 the master's CMD_SYNC holds
                    // the same code, text and time that the slaves set.
                    MainClass.CMD_SYNC.Time = System.Convert.ToInt64(SendTime);
                    byte[] list_Time = BitConverter.GetBytes(SendTime);



                    // Same three-byte number encoding and all-zero broadcast rule as the angle
                    // commands.
                    byte[] number = StringToByteArray(deviceNumber.ToString("x6"));//name

                    Boolean flag_broad = true;
                    for (int i = 0; i < number.Length; i++)
                    {
                        if (number[i] != 0)
                        {
                            flag_broad = false;
                        }
                    }

                    if (flag_broad == true)
                    {
                        number = new byte[3];
                        Array.Clear(number, 0, number.Length);
                    }



                    // Data: code(2) + number(3) + time(4) + payload + counter(1). For "goto 5"
                    // that is 11 bytes, and the slave reads a payload of 11 - 10 = 1 byte.
                    Byte[] LIST_Full = new byte[CMD_FOR_SLAVE.Length + number.Length + list_Time.Length+1+Size_list_send];//CR

                    Array.Copy(CMD_FOR_SLAVE, LIST_Full, CMD_FOR_SLAVE.Length);
                    Array.Copy(number, 0, LIST_Full, CMD_FOR_SLAVE.Length ,number.Length);
                    Array.Copy(list_Time, 0, LIST_Full, CMD_FOR_SLAVE.Length + number.Length , list_Time.Length);
                    
                    //Data
                    if (Size_list_send > 0)
                    {
                        Array.Copy(list_dt, 0, LIST_Full, CMD_FOR_SLAVE.Length + number.Length + list_Time.Length, list_dt.Length);
                    }

                    // One counter value for all five copies below.
                    CountRepeatSend++;
                    LIST_Full[LIST_Full.Length - 1] = CountRepeatSend;//1 byte

                   // Send-----
                    Send(AddressMaster, NoAddressSlave, (UInt16)(LIST_Full.Length), 9, LIST_Full);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)(LIST_Full.Length), 9, LIST_Full);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)(LIST_Full.Length), 9, LIST_Full);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)(LIST_Full.Length), 9, LIST_Full);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)(LIST_Full.Length), 9, LIST_Full);
                    System.Threading.Thread.Sleep(250);

                }
                catch
                {
                    Console.WriteLine("Error 485: CMD Player " + CMD_Send);
                }
            }

            if (StoppedWallTimer)
            { MainClass.TimerWallSet_Time.Enabled = true; }

        }

       
      //--------CASINO-----------
        public void PI_Send_SMD_Game(string Name, UInt16 cmd_Game, int reply)
        {
            // Shared sender for codes without arguments. It uses the same wall-timer pause as the
            // other addressed commands.
            bool StoppedWallTimer = false;
            if (MainClass.TimerWallSet_Time.Enabled)
            {
                MainClass.TimerWallSet_Time.Enabled = false;
                StoppedWallTimer = true;
                Thread.Sleep(400);
            }
            try
            {
                uint deviceNumber = Convert.ToUInt32(Name);
                byte[] Cmd = BitConverter.GetBytes(cmd_Game);
                byte[] number = StringToByteArray(deviceNumber.ToString("x6"));//name

                // Data: code(2) + number(3) + counter(1) = 6 bytes.
                byte[] Packet = new byte[(Cmd.Length + 3) + 1];//CR

                Boolean flag_broad = true;
                for (int i = 0; i < number.Length; i++)
                {
                    if (number[i] != 0)
                    {
                        flag_broad = false;
                    }
                }

                if (flag_broad == true)
                {
                    number = new byte[3];
                    Array.Clear(number, 0, number.Length);
                }



                Array.Copy(Cmd, Packet, Cmd.Length);
                Array.Copy(number, 0, Packet, Cmd.Length, 3);

                CountRepeatSend++;
                Packet[Packet.Length - 1] = CountRepeatSend;//1 byte


                // reply sets the number of copies: 6 for the casino diagnostic commands and 1 for
                // each joystick command. A value of 0 or less sends nothing, though the counter
                // has already advanced.
                while (reply > 0)
                {
                    reply = reply - 1;
                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);
                }



            }
            catch
            {
                Console.WriteLine("Error 485: Set = " + cmd_Game);
            }
            if (StoppedWallTimer)
            { MainClass.TimerWallSet_Time.Enabled = true; }
        }


        public override void PI_Diagnostic_On_Casino(string Name)
        {
            // Code 37, sent six times.
            PI_Send_SMD_Game(Name, (UInt16)CMD.Diagnostic_On_Casino, 6);
        }

        public override void Pi_Joysticks_UP(string Name)
        {
            // Code 40 sent once; each joystick method differs only in its code (40–48).
            PI_Send_SMD_Game(Name, (UInt16)CMD.Joysticks_UP, 1);
        }

        public override void Pi_Joysticks_Down(string Name)
        {
            PI_Send_SMD_Game(Name, (UInt16)CMD.Joysticks_Down, 1);
        }

        public override void Pi_Joysticks_Left(string Name)
        {
            PI_Send_SMD_Game(Name, (UInt16)CMD.Joysticks_Left, 1);
        }

        public override void Pi_Joysticks_Right(string Name)
        {
            PI_Send_SMD_Game(Name, (UInt16)CMD.Joysticks_Right, 1);
        }

        public override void Pi_Joysticks_Shoot(string Name)
        {
            PI_Send_SMD_Game(Name, (UInt16)CMD.Joysticks_Shoot, 1);
        }

        public override void Pi_Joysticks_Zoom_IN(string Name)
        {
            PI_Send_SMD_Game(Name, (UInt16)CMD.Joysticks_Zoom_IN, 1);
        }

        public override void Pi_Joysticks_Zoom_Out(string Name)
        {
            PI_Send_SMD_Game(Name, (UInt16)CMD.Joysticks_Zoom_Out, 1);
        }

        public override void Pi_Joysticks_Assemble(string Name)
        {
            PI_Send_SMD_Game(Name, (UInt16)CMD.Joysticks_Assemble, 1);
        }

        public override void Pi_Joysticks_Disassemble(string Name)
        {
            PI_Send_SMD_Game(Name, (UInt16)CMD.Joysticks_Disassemble, 1);
        }

        /// <summary>
        /// Sends code 49 with x, y and z as three bytes after the device number (9 data bytes),
        /// only once.
        /// </summary>
        public override void Pi_SetCoordinate(string Name, byte x, byte y, byte z)
        {
                  bool StoppedWallTimer = false;
            if (MainClass.TimerWallSet_Time.Enabled)
            {
                MainClass.TimerWallSet_Time.Enabled = false;
                StoppedWallTimer = true;
                Thread.Sleep(400);
            }

            {
                try
                {
                    uint deviceNumber = Convert.ToUInt32(Name);

                    byte[] Cmd = BitConverter.GetBytes((UInt16)CMD.SetCoordinate);
                    byte[] AngleData = new byte[3];
                    AngleData[0]=x;
                    AngleData[1]=y;
                    AngleData[2]=z;

                    byte[] number = StringToByteArray(deviceNumber.ToString("x6"));//name

                    // Same size as the angle packet plus one byte: code(2) + number(3) + xyz(3) +
                    // counter(1).
                    byte[] Packet = new byte[(Cmd.Length + AngleData.Length + 3) + 1];//CR

                    Boolean flag_broad = true;
                    for (int i = 0; i < number.Length; i++)
                    {
                        if (number[i] != 0)
                        {
                              flag_broad = false;
                        }
                    }

                    if (flag_broad == true)
                    {
                        number = new byte[3];
                        Array.Clear(number, 0, number.Length);
                    }



                    Array.Copy(Cmd, Packet, Cmd.Length);
                    Array.Copy(number, 0,Packet, Cmd.Length, 3);
                    Array.Copy(AngleData, 0, Packet, Cmd.Length + 3, AngleData.Length);

                    CountRepeatSend++;
                    Packet[Packet.Length - 1] = CountRepeatSend;//1 byte

                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);
                }
                catch
                {
                    Console.WriteLine("Error 485: Pi_SetCoordinate");
                }

            }

            if (StoppedWallTimer)
            { MainClass.TimerWallSet_Time.Enabled = true; }
        
        }

        public override void PI_Diagnostic_Off_Casino(string Name)
        {
            // Code 38, sent six times.
            PI_Send_SMD_Game(Name, (UInt16)CMD.Diagnostic_Off_Casino, 6);
        }

        /// <summary>
        /// Code 39 with R, G and B after the device number, sent six times 250 ms apart.
        /// </summary>
        public override void PI_InitBrightnessDisplay_Casino(string Name, byte R, byte G, byte B)
        {
            bool StoppedWallTimer = false;
            if (MainClass.TimerWallSet_Time.Enabled)
            {
                MainClass.TimerWallSet_Time.Enabled = false;
                StoppedWallTimer = true;
                Thread.Sleep(400);
            }
            try
            {
                uint deviceNumber = Convert.ToUInt32(Name);
                byte[] Cmd = BitConverter.GetBytes((UInt16)CMD.InitBrightness_Casino);

                byte[] ColorData = new byte[3];
                ColorData[0]=R;
                ColorData[1]=G;
                ColorData[2]=B;

                byte[] number = StringToByteArray(deviceNumber.ToString("x6"));//name

                byte[] Packet = new byte[(Cmd.Length + ColorData.Length + 3) + 1];//CR

                Boolean flag_broad = true;
                for (int i = 0; i < number.Length; i++)
                {
                    if (number[i] != 0)
                    {
                        flag_broad = false;
                    }
                }

                if (flag_broad == true)
                {
                    number = new byte[3];
                    Array.Clear(number, 0, number.Length);
                }

               

                Array.Copy(Cmd, Packet, Cmd.Length);
                Array.Copy(number, 0, Packet, Cmd.Length, 3);
                Array.Copy(ColorData, 0, Packet, Cmd.Length + 3, ColorData.Length);

                CountRepeatSend++;
                Packet[Packet.Length - 1] = CountRepeatSend;//1 byte

              
               
                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);

                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);
                    Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                    System.Threading.Thread.Sleep(250);

            }
            catch
            {
                Console.WriteLine("Error 485: InitBrightness_Casino");
            }
            if (StoppedWallTimer)
            { MainClass.TimerWallSet_Time.Enabled = true; }
        }

        /// <summary>
        /// Uses CMD.STOP (36), not CMD.Stop (21). The three result bytes follow the device number,
        /// and the packet is sent six times.
        /// </summary>
        public override void Stop_Casino(string Name, byte Result1, byte Result2, byte Result3)
        {
            bool StoppedWallTimer = false;
            if (MainClass.TimerWallSet_Time.Enabled)
            {
                MainClass.TimerWallSet_Time.Enabled = false;
                StoppedWallTimer = true;
                Thread.Sleep(400);
            }

            try
            {
                uint deviceNumber = Convert.ToUInt32(Name);

                byte[] Cmd = BitConverter.GetBytes((UInt16)CMD.STOP);
                byte[] AngleData = new byte[3];
                AngleData[0] = Result1;
                AngleData[1] = Result2;
                AngleData[2] = Result3;

                byte[] number = StringToByteArray(deviceNumber.ToString("x6"));//name

                byte[] Packet = new byte[(Cmd.Length + AngleData.Length + 3) + 1];//CR

                Boolean flag_broad = true;
                for (int i = 0; i < number.Length; i++)
                {
                    if (number[i] != 0)
                    {
                        flag_broad = false;
                    }
                }

                if (flag_broad == true)
                {
                    number = new byte[3];
                    Array.Clear(number, 0, number.Length);
                }



                Array.Copy(Cmd, Packet, Cmd.Length);
                Array.Copy(number, 0, Packet, Cmd.Length, 3);
                Array.Copy(AngleData, 0, Packet, Cmd.Length + 3, AngleData.Length);

                CountRepeatSend++;
                Packet[Packet.Length - 1] = CountRepeatSend;//1 byte

                Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                System.Threading.Thread.Sleep(250);
                Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                System.Threading.Thread.Sleep(250);
                Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                System.Threading.Thread.Sleep(250);

                Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                System.Threading.Thread.Sleep(250);
                Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                System.Threading.Thread.Sleep(250);
                Send(AddressMaster, NoAddressSlave, (UInt16)(Packet.Length), 9, Packet);
                System.Threading.Thread.Sleep(250);

            }
            catch
            {
                Console.WriteLine("Error 485: Stop_Casino");
            }



            if (StoppedWallTimer)
            { MainClass.TimerWallSet_Time.Enabled = true; }
        }

        /// <summary>
        /// Sends the current UTC time as command 8, once and without pausing the wall timer. Each
        /// slave turns such a frame into one Delta sample.
        /// </summary>
        public override void PI_SyncTime()
        {

            byte[] LIST_1 = BitConverter.GetBytes(ConvertToUnixTimestamp(DateTime.UtcNow));
            Send(AddressMaster, NoAddressSlave, (UInt16)LIST_1.Length, 8, LIST_1);//8
        }

        /// <summary>
        /// Returns false when HEX_File does not exist and true otherwise; nothing is sent on the
        /// bus.
        /// </summary>
        public override Boolean PI_WriteBootloader(string Name, string HEX_File)
        {

            if (!System.IO.File.Exists(HEX_File))
            { return false; }

            return true;
        }
    }

}
