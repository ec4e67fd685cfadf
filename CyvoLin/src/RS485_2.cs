/*
 * Frames RS-485 traffic as a 0x55 start byte, a 16-bit command, a 16-bit payload length, the
 * payload and a CRC16 over command, length and payload. An instance built with FlagWall true reads
 * replies in ReadPI and records per-device state in MainClass.MainWall; otherwise ReadEragon
 * executes incoming commands on the device side. PI_* senders put an address list before the
 * payload and a repeat counter after it, and most ReadEragon commands are ignored when that
 * counter equals the last one accepted. Mutex485CMD serializes whole operations, Mutex485
 * serializes bus writes, and waiting senders poll flags that the read threads set.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.IO;// для хранения информации
using System.Text;
using System.Linq;

namespace CyvoLin
{
    class RS485_2 : RS232
    {
        /// <summary>
        /// Last flash address the bootloader path works up to. WriteBootloader uses it for the
        /// erase block count, the checksum block size and its erase wait: 400 * 0xEFFF / 16384 is
        /// 1499 in integer division, so each erase poll sleeps 1499 / 20 = 74 ms.
        /// </summary>
        public static uint EndAddr = 0xEFFF;

        /// <summary>
        /// Held for a whole high-level operation, such as a PI_* command or Eragon_SEND_RPM. A
        /// Mutex belongs to the thread that acquired it and counts nested waits, so a method that
        /// already holds it can call another method that waits on it again, as PI_Power_On does
        /// through PI_Send_Player_CMD. Every wait must be matched by a release on that same thread.
        /// </summary>
        public static Mutex Mutex485CMD = new Mutex();
        /// <summary>
        /// Held only around the repeated Send loop, so frames from different callers do not
        /// interleave on the bus.
        /// </summary>
        public static Mutex Mutex485 = new Mutex();

        /// <summary>
        /// CountRepeatSend is incremented once per logical command, written as the last payload
        /// byte of every repetition of that command, and wraps from 255 to 0. CountRepeatReceive
        /// holds the last counter accepted. It is one value shared by all command types, so a frame
        /// is dropped when its counter equals that of the previous accepted frame of any type.
        /// </summary>
        private byte CountRepeatSend = 0, CountRepeatReceive = 0;

        /// <summary>
        /// Set by ReadPI as soon as a complete frame has been collected, before the CRC check.
        /// PI_Valid_Key clears it and then checks whether anything arrived.
        /// </summary>
        private bool FlagReceive485Pack = false;

        /// <summary>
        /// Written by ReadPI from bootloader replies. The Bootloader* helpers reset it to 0 before
        /// each request and then poll for 1, or compare it with 'D' in BootloaderReset.
        /// </summary>
        private byte StatusBootloader = 0;
        /// <summary>
        /// Byte count of the frame ReadPI is assembling. The bootloader helpers also zero it, and
        /// the bootloader reply cases compare it with the reply size they need before reading.
        /// </summary>
        private int ReceiveCount = 0;
        /// <summary>
        /// Command codes carried in the first two frame bytes. Senders may OR in 0x4000 or 0x8000.
        /// Both read loops mask the code with 0x3FFF before the switch, so those flag bits do not
        /// change which case runs.
        /// </summary>
        private enum CMD485
        {
            Set_Name = 0x0001,
            Set_Key = 0x0002,
            Alarm_ON = 0x0003,
            Motor_ON = 0x0004,
            Motor_OFF = 0x0005,
            Power_ON = 0x0006,
            Power_OFF = 0x0007,
            Get_Name = 0x0027,
            Valid_Key = 0x0028,
            Bootloader_Mode = 0x0029,
            Start_BotMode = 0x0030,
            Get_Error_PIC = 0x0023,
            Set_Speed = 0x000A,
            Set_RPM = 0x000C,
            Ping = 0x000B,
            Status485 = 0x0031,
            Set_Mode = 0x0032,
            Transmit_Key = 0x0009,
            Get_Error_Eragon = 0x0024,
            Diagnostic_ON = 0x0010,
            Diagnostic_OFF = 0x0011,
            Activation = 0x0025,
            Set_Networks = 0x0033,
            Restart_Master = 0x0034,
            Set_Brightness = 0x0035,
            Set_Brightness_Percent = 0x0036,
            Clear_Content = 0x0037,
            Emergency_Stop_ON = 0x0038,
            Emergency_Stop_OFF = 0x0039,
            Set_AngleF = 0x0012,
            Set_Time = 0x0008,
            Set_Angle = 0x0013,
            Play = 0x0014,
            Stop = 0x0015,
            Pause = 0x0016,
            GOTO = 0x0017,
            Prev = 0x0018,
            Next = 0x0019,
            SyncTime = 0x0020,
            PLAYLIST_SET_SYNC = 0x0021,
            PLAYLIST_SET = 0x0022,
            Add_Media = 0x0026,
            Stop_Casino = 0x003C,
            Joysticks_UP = 0x003D,
            Joysticks_Down = 0x003E,
            Joysticks_Left = 0x002A,
            Joysticks_Right = 0x002B,
            Joysticks_Shoot = 0x002C,
            Joysticks_Zoom_IN = 0x002D,
            Joysticks_Zoom_Out = 0x002E,
            Joysticks_Assemble = 0x002F,
            Joysticks_Disassemble = 0x003A,
            SetCoordinate = 0x003B,
        };//для чтения название команд

        /// <summary>
        /// Operation byte of a bootloader request or reply. Payload byte 0 holds Start (0x55) and
        /// byte 1 holds the operation; ReadPI reads them back as ReceiveBuf[4] and ReceiveBuf[5].
        /// </summary>
        enum CMD_Bootloader
        {
            Start = 0x55,
            Get_Version = 0x00,
            Write_Flash_Memory = 0x02,
            Erasing_Device = 0x03,
            Calculate_Checksum = 0x08,
            Reset_Device = 0x09,
        };//для чтения название команд

        /// <summary>
        /// When true, ReadEragon passes the payloads of the player, motor, power, key-check and
        /// angle commands through DecryptTest before reading them.
        /// </summary>
        private bool FLAG_Test = false;
        

        /// <summary>
        /// Transceiver direction for RS485_Direction_Set: Write writes "1" to the GPIO value file,
        /// Read writes "0".
        /// </summary>
        enum RS485_Direction
        {
            Write = 0x01,
            Read = 0x00,
        }
        /// <summary>
        /// Offsets between local UTC and the master time, taken from Set_Time frames. The array is
        /// twice CountSync485 long, so CountSetTime can keep rising while
        /// TimeSyncClient.FlagBuzy485 holds off evaluation; once the index passes the end it wraps
        /// to 0.
        /// </summary>
        private TimeSpan[] Delta = new TimeSpan[TimeSyncClient.CountSync485 * 2];
        /// <summary>
        /// Bootloader reply data. BootVersion comes from Get_Version reply bytes 14 and 15 and must
        /// equal 0x19, 0x00 for BootloaderGetID to succeed. DeviceID is read from bytes 20 and 21.
        /// </summary>
        byte[] BootVersion = new byte[2];
        byte[] DeviceID = new byte[2];
        /// <summary>
        /// These two bytes go at offsets 4 and 5 of every erase and write request that
        /// WriteBootloader builds.
        /// </summary>
        byte[] UnlockSequence = { 0x55, 0xAA };
        /// <summary>
        /// Checksum bytes from a Calculate_Checksum reply. BootloaderCheckSumm compares them byte
        /// by byte with the expected sum.
        /// </summary>
        byte[] CheckSummReceived = new byte[2];

        /// <summary>
        /// Set by the single-name PI_Send_Player_CMD overloads, true when the name is "0". The
        /// array overload reads it to choose PLAYLIST_SET_SYNC over PLAYLIST_SET for code 2014.
        /// </summary>
        bool Flag_PLAYLIST_SET_SYNC = false;

        /// <summary>
        /// Words found in a PIC status reply. ReadPI maps the POWER, MOTOR and BOOTLOADER values
        /// onto DeviceStatus Status bits and logs ERROR_ALARM_MASTER. Every word, mapped or not, is
        /// kept in ErrPIC.
        /// </summary>
        enum ErrPIC
        {
            ERROR_MOTOR_NO_ROT = 0x0001,
            ERROR_STOP_FROM_IND = 0x0002,
            ERROR_STOP_FROM_DOME = 0x0003,
            ERROR_FROM_POT = 0x0004,
            ERROR_ALARM = 0x0005,
            ERROR_ALARM_MASTER = 0x0006,
            BOOTLOADER_MODE = 0x0100,
            POWER_OFF = 0x0200,
            POWER_ON = 0x0201,
            MOTOR_ON = 0x0203,
            MOTOR_OFF = 0x0202,
        };

        /// <summary>
        /// Set by ReadEragon on any Status485 frame. EragonSend clears it before each attempt and
        /// takes its becoming true as the acknowledgement, whichever command was sent.
        /// </summary>
        bool Flag485RecieveIR = false;

        /// <summary>
        /// Set by ReadPI when a Get_Error_PIC or Get_Error_Eragon reply from any device passes the
        /// CRC check. PI_Get_Error_PIC and PI_Get_Error_Eragon each clear their flag and then poll
        /// it.
        /// </summary>
        bool Flag485SendErrorPic = false;
        bool Flag485SendErrorEragon = false;

        /// <summary>
        /// Milliseconds of extra wait per address in a frame. The pause after a send becomes
        /// delay485 + 2.5 * addresses, so 4 addresses give 350 + 10 ms. Set_Time also adds this
        /// amount per address to its transmit delay.
        /// </summary>
        private float TransmitPause_For_one_Addr = 2.5f;

        /// <summary>
        /// Counts Set_Time frames received while FlagWaitCMD485 is false. On the third one the
        /// master's TIME_SYNC is adopted and the count restarts. Player commands reset it to 0.
        /// </summary>
        byte CountWaitCMD485 = 0;

        /// <summary>
        /// Speed limits. A Set_RPM from the bus is acted on only strictly between them (501 to
        /// 999). Eragon_SEND_RPM clamps its target into 500..1000.
        /// </summary>
        private int RPM_MAX = 1000;
        private int RPM_MIN = 500;

        /// <summary>
        /// Status holder created for the master role from the DeviceStatus settings file, with a
        /// one-entry status array.
        /// </summary>
        private WallClass DeviceStatus;

        /// <summary>
        /// Sets the timing and the role. CountDelaySync is 5 for the master and 250 otherwise. The
        /// device name drops its 3-character prefix, so "H-R12" becomes "12", which is the form the
        /// address parsing elsewhere expects.
        /// </summary>
        public RS485_2(bool FlagWall, string NameAddr, string NamePort, int COM_BaudRate) : base(FlagWall, NameAddr, NamePort, COM_BaudRate)
        {
            // Each construction replaces the static playlist timer with a new, disabled one;
            // PI_Power_On enables it.
            SetTimerRSetPlaylisyt();
            // Pause in ms after each repetition sent by the NO_ENCRYPT and ENCRYPT senders.
            // Per-address time is added on top of it.
            delay485 = 350;
            if (FlagWall)
            {
                MainClass.CountDelaySync = 5;
            }
            else
            {
                MainClass.CountDelaySync = 250;
            }

            DeviceName = NameAddr.Substring(3);
            PortName = NamePort;
            BaudRate = COM_BaudRate;
            // Milliseconds for 128 bit times (8 * 16) at the port speed, added to TimeDelayTx. At
            // 115200 baud that is 128 / 115200 s, about 1.11 ms.
            float timeFor1byteInMilliseconds = ((1.0f / BaudRate) * 8 * 16) * 1000;
            TimeDelayTx += timeFor1byteInMilliseconds;
            // The role picks the read loop: ReadPI parses replies for the master, and ReadEragon
            // executes commands otherwise. The thread is only created here, not started.
            if (FlagWall)
            {
                Console.WriteLine("MASTER");
                readThread = new Thread(ReadPI);
                DeviceStatus = new WallClass(MainClass.SettingLocal.FilePathForSettings + "DeviceStatus", false);
                DeviceStatus.Wall.DeviceStatus = new ConfigWall.StructStatus[1];
            }
            else
            {
                Console.WriteLine("SLAVE");
                readThread = new Thread(ReadEragon);
            }

            readThread.Priority = ThreadPriority.Highest;

            // 8 data bits, no parity, one stop bit and no handshake. That makes 10 bit times per
            // byte, the figure RS485_Direction_Set uses for its wait.
            _serialPort = new SerialPort();
            _serialPort.PortName = PortName;
            _serialPort.BaudRate = BaudRate;
            _serialPort.Parity = Parity.None;
            _serialPort.DataBits = 8;
            _serialPort.StopBits = StopBits.One;
            _serialPort.Handshake = Handshake.None;

            // A Read that gets no byte within 50 ms throws a TimeoutException. The read loops
            // catch it and start a fresh frame, so a frame whose bytes pause longer than that is
            // lost.
            _serialPort.ReadTimeout = 50;
            _serialPort.WriteTimeout = 500;
        }

        /// <summary>
        /// AES helper used with KeyPi by DecryptTest and PI_SEND_CMD_ENCRYPT.
        /// </summary>
        CryptographyPI CryptPI = new CryptographyPI();

        /// <summary>
        /// Master read loop. It gathers one frame, checks its CRC, and updates the matching
        /// DeviceStatus entries or the bootloader state, then starts over. Any exception is
        /// swallowed and the partial frame is discarded, including read timeouts and index errors
        /// from short payloads.
        /// </summary>
        public void ReadPI()
        {
            while (_continue)
            {
                try
                {
                    string strName = "";
                    string strStatus = "";
                    string strVersion = "";
                    byte[] ReceiveBuf = new byte[2048];
                    ReceiveCount = 0;
                    // Frame size before the payload length is known: 2 command + 2 length + 2 CRC
                    // bytes. MaxPacket caps the announced size at 1024.
                    ushort CountPacket = 6;
                    ushort MaxPacket = 1024;
                    bool FlagCount = true;
                    bool FlagStart = true;
                    while (_continue)
                    {
                        byte[] Buf = new byte[2048];
                        // Read returns whatever bytes are waiting, so one frame may arrive over
                        // several chunks that are appended in order.
                        int CountRead = _serialPort.Read(Buf, 0, Buf.Length);
                        if (FlagLog)
                        {
                            Console.WriteLine("Recieve = " + CountRead + " byte");
                            string StrRecieve = "";
                            for (int i = 0; i < CountRead; i++)
                            {
                                StrRecieve = StrRecieve + " : " + Buf[i].ToString("x2");
                            }
                            Console.WriteLine("StrRecieve = " + StrRecieve);
                        }
                        // Only the first chunk of a frame is tested for the start byte. This
                        // leaves the command at ReceiveBuf[0], which the header offsets below
                        // assume.
                        if ((Buf[0] == 0x55) & FlagStart)//пропускаем стартовый байт
                        {
                            CountRead--;
                            Array.Copy(Buf, 1, ReceiveBuf, ReceiveCount, CountRead);
                            ReceiveCount += CountRead;
                        }
                        else
                        {
                            Array.Copy(Buf, 0, ReceiveBuf, ReceiveCount, CountRead);
                            ReceiveCount += CountRead;
                        }
                        FlagStart = false;
                        // Once the 4-byte header is in, the target becomes 6 plus the announced
                        // payload length. A 3-byte payload gives 9, and the loop ends when 9 bytes
                        // are held. This adjustment runs once per frame.
                        if ((ReceiveCount >= CountPacket) & FlagCount)
                        {
                            FlagCount = false;
                            // A sum above 65535 makes Convert.ToUInt16 throw; the outer catch
                            // swallows it and the frame is dropped.
                            CountPacket = Convert.ToUInt16(CountPacket + BitConverter.ToUInt16(ReceiveBuf, 2));
                            // An announced size over 1024 sets the target to 0. Collection then
                            // ends at once, and the bytes held so far go to the CRC check below.
                            if (CountPacket > MaxPacket)
                            {
                                CountPacket = 0;
                            }
                        }
                        if (CountPacket <= ReceiveCount)
                        {
                            break;
                        }
                    }

                    int countDevice = 0;
                    FlagReceive485Pack = true;
                    byte[] Data = new byte[1];
                    // Header fields, then the received CRC written as lower-case hex. Both CRCs
                    // are formatted the same way, so the two strings match exactly when the
                    // numbers match.
                    ushort CMD = BitConverter.ToUInt16(ReceiveBuf, 0);
                    ushort CountData = BitConverter.ToUInt16(ReceiveBuf, 2);
                    string CRCRecieve = BitConverter.ToUInt16(ReceiveBuf, 4 + CountData).ToString("x2");
                    // The CRC covers command, length and payload (CountData + 4 bytes) but not the
                    // start byte.
                    byte[] DataCRC = new byte[CountData + 4];
                    Array.Copy(ReceiveBuf, 0, DataCRC, 0, CountData + 4);
                    string hexCRC = Crc16.ComputeChecksum(DataCRC).ToString("x2");
                    if (hexCRC == CRCRecieve)
                    {
                        CMD &= 0x3FFF;
                        // With no payload, Data stays a one-byte zero array. Cases that read
                        // Data[CountData - 1] then index -1 and throw into the outer catch.
                        if (CountData > 0)
                        {
                            Data = new byte[CountData];
                            Array.Copy(ReceiveBuf, 4, Data, 0, CountData);
                        }
                        byte Repeat;
                        switch (CMD)
                        {
                            // The last payload byte is the repeat counter, and a repeat is
                            // ignored. The name is read from the first 4 payload bytes
                            // (ReceiveBuf[4]) and only logged.
                            case (ushort)CMD485.Set_Name:
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                strName = BitConverter.ToUInt32(ReceiveBuf, 4).ToString();
                                Console.WriteLine("485 Set_Name - H-R" + strName);
                                break;
                            case (ushort)CMD485.Set_Key:
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                Console.WriteLine("485 Set_Key");
                                break;
                            // Alarm_ON has no repeat check, so every repetition sets FlagAlarm
                            // again.
                            case (ushort)CMD485.Alarm_ON:
                                Console.WriteLine("485 Alarm_ON");
                                FlagAlarm = true;
                                break;
                            // Device-side error report. The payload is a 4-byte name, then 16-bit
                            // words, then the repeat byte. Every DeviceStatus entry whose name
                            // matches after its 3-character prefix is refreshed, and Status bit
                            // 0x01 records that a report arrived.
                            case (ushort)CMD485.Get_Error_Eragon:
                                Flag485SendErrorEragon = true;
                                strName = BitConverter.ToUInt32(ReceiveBuf, 4).ToString();
                                countDevice = 0;
                                // countDevice follows the position of Device, so writes go to the
                                // array element rather than to the foreach variable.
                                foreach (ConfigWall.StructStatus Device in MainClass.MainWall.Wall.DeviceStatus)
                                {
                                    if (strName == Device.Name.Substring(3))
                                    {
                                        MainClass.MainWall.Wall.DeviceStatus[countDevice].ErrEragon.Clear();
                                        strStatus = "485 Status Eragon from H-R" + strName;
                                        MainClass.MainWall.Wall.DeviceStatus[countDevice].Status |= 0x01;
                                        // Words start at payload offset 4 and stop before the
                                        // trailing repeat byte. An 11-byte payload yields words at
                                        // 4, 6 and 8.
                                        for (int i = 4; i < Data.Length - 1; i += 2)
                                        {
                                            ushort Err = BitConverter.ToUInt16(Data, i);
                                            strStatus = strStatus + "  " + Err;
                                            try
                                            {
                                                BitArray Bits = new BitArray(BitConverter.GetBytes(Err));
                                                // Bit 15 set with bit 14 clear marks the status word
                                                // built by Eragon_Send_Error_Worker; speed words
                                                // carry 0x4000 and temperature words 0xC000. Bit 7
                                                // of the status word, the sender's
                                                // TimeSyncClient.SetTime485, is mirrored into Status
                                                // bit 0x10.
                                                if (Bits[15] && !Bits[14])//слово статуса
                                                {
                                                    if (Bits[7])
                                                    {
                                                        MainClass.MainWall.Wall.DeviceStatus[countDevice].Status |= 0x10;
                                                    }
                                                    else
                                                    {
                                                        MainClass.MainWall.Wall.DeviceStatus[countDevice].Status &= 0xEF;
                                                    }
                                                }
                                            }
                                            catch { }
                                            // Every word is kept in ErrEragon, including the
                                            // status, speed and temperature words.
                                            MainClass.MainWall.Wall.DeviceStatus[countDevice].ErrEragon.Add(Err);
                                        }
                                    }
                                    countDevice++;
                                }
                                if (FlagLog)
                                {
                                    Console.WriteLine(strStatus);
                                }
                                break;
                            // PIC report. Payload bytes 0 to 3 are the name, and bytes 4 and 5 are
                            // joined with a dot as the version (bytes 2 and 7 give "2.7"). 16-bit
                            // words follow from offset 6. Status bit 0x02 records that a PIC
                            // report arrived.
                            case (ushort)CMD485.Get_Error_PIC:
                                {
                                    Flag485SendErrorPic = true;
                                    bool FlagBoot = false;
                                    strName = BitConverter.ToUInt32(Data, 0).ToString();
                                    strVersion = Data[4] + "." + Data[5];
                                    countDevice = 0;
                                    foreach (ConfigWall.StructStatus Device in MainClass.MainWall.Wall.DeviceStatus)
                                    {
                                        if (strName == Device.Name.Substring(3))
                                        {
                                            MainClass.MainWall.Wall.DeviceStatus[countDevice].ErrPIC.Clear();
                                            strStatus = "485 Status PIC from H-R" + strName;
                                            MainClass.MainWall.Wall.DeviceStatus[countDevice].Status |= 0x02;
                                            MainClass.MainWall.Wall.DeviceStatus[countDevice].VersionPIC = strVersion;
                                            for (int i = 6; i < Data.Length - 1; i += 2)
                                            {
                                                ushort Err = BitConverter.ToUInt16(Data, i);
                                                strStatus = strStatus + "  " + Err;
                                                // State words set or clear Status bits: 0x04 for
                                                // motor on, 0x08 for power on. BOOTLOADER_MODE
                                                // anywhere in the list sets 0x20 after the loop, and
                                                // its absence clears 0x20.
                                                switch (Err)
                                                {
                                                    case (ushort)ErrPIC.BOOTLOADER_MODE:
                                                        FlagBoot = true;
                                                        break;
                                                    case (ushort)ErrPIC.MOTOR_ON:
                                                        MainClass.MainWall.Wall.DeviceStatus[countDevice].Status |= 0x04;
                                                        break;
                                                    case (ushort)ErrPIC.POWER_ON:
                                                        MainClass.MainWall.Wall.DeviceStatus[countDevice].Status |= 0x08;
                                                        break;
                                                    case (ushort)ErrPIC.MOTOR_OFF:
                                                        MainClass.MainWall.Wall.DeviceStatus[countDevice].Status &= 0xFB;
                                                        break;
                                                    case (ushort)ErrPIC.POWER_OFF:
                                                        MainClass.MainWall.Wall.DeviceStatus[countDevice].Status &= 0xF7;
                                                        break;
                                                    case (ushort)ErrPIC.ERROR_ALARM_MASTER:
                                                        Console.WriteLine("ERROR_ALARM_MASTER  = H-R" + strName);
                                                        break;
                                                }
                                                MainClass.MainWall.Wall.DeviceStatus[countDevice].ErrPIC.Add(Err);
                                            }
                                            if (FlagBoot)
                                            {
                                                Console.WriteLine("BOOTLOADER_MODE");
                                                MainClass.MainWall.Wall.DeviceStatus[countDevice].Status |= 0x20;
                                            }
                                            else
                                            {
                                                MainClass.MainWall.Wall.DeviceStatus[countDevice].Status &= 0xDF;
                                            }
                                            if (FlagLog)
                                            {
                                                Console.WriteLine("Version = " + strVersion);
                                                Console.WriteLine("Status = " + MainClass.MainWall.Wall.DeviceStatus[countDevice].Status);
                                            }
                                        }
                                        countDevice++;
                                    }
                                    if (FlagLog)
                                    {
                                        Console.WriteLine(strStatus);
                                    }
                                    break;
                                }
                            // Bootloader replies are accepted only when payload byte 0 is 0x55;
                            // byte 1 picks the operation. The offsets below are absolute
                            // ReceiveBuf positions, so ReceiveBuf[14] is payload byte 10.
                            case (ushort)CMD485.Bootloader_Mode:
                                if (ReceiveBuf[4] != (byte)CMD_Bootloader.Start)
                                {
                                    break;
                                }
                                switch (ReceiveBuf[5])
                                {
                                    // Get_Version stores the version and device ID but does not
                                    // touch StatusBootloader. BootloaderGetID therefore waits out
                                    // its full poll and then checks BootVersion.
                                    case (byte)CMD_Bootloader.Get_Version:
                                        if (ReceiveCount >= 26)
                                        {
                                            BootVersion[0] = ReceiveBuf[14];
                                            BootVersion[1] = ReceiveBuf[15];
                                            DeviceID[0] = ReceiveBuf[20];
                                            DeviceID[1] = ReceiveBuf[21];
                                            ReceiveCount = 0;
                                        }
                                        break;
                                    // Write, erase and reset replies put their status byte into
                                    // StatusBootloader. BootloaderSend waits for 1, and
                                    // BootloaderReset compares it with 'D'.
                                    case (byte)CMD_Bootloader.Write_Flash_Memory:
                                    case (byte)CMD_Bootloader.Erasing_Device:
                                    case (byte)CMD_Bootloader.Reset_Device:
                                        if (ReceiveCount >= 11)
                                        {
                                            StatusBootloader = ReceiveBuf[14];
                                            ReceiveCount = 0;
                                        }
                                        break;
                                    // Checksum replies set StatusBootloader to 1 whatever the sum
                                    // is, and leave the comparison to BootloaderCheckSumm.
                                    case (byte)CMD_Bootloader.Calculate_Checksum:
                                        if (ReceiveCount >= 12)
                                        {
                                            StatusBootloader = 1;
                                            CheckSummReceived[0] = ReceiveBuf[14];
                                            CheckSummReceived[1] = ReceiveBuf[15];
                                            ReceiveCount = 0;
                                        }
                                        break;
                                }
                                break;
                        }
                    }
                    else if (FlagLog)
                    {
                        Console.WriteLine("********************************");
                        Console.WriteLine("Error CRC  CRCRecieve!=hexCRC : " + CRCRecieve + " != " + hexCRC);
                        Console.WriteLine("********************************");
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Device-side read loop. It collects a frame by the same size rules as ReadPI, but without
        /// skipping a leading byte, then checks the CRC and executes the command. Most cases drop a
        /// frame whose last payload byte equals CountRepeatReceive; Status485, Transmit_Key and
        /// Set_Time have no such check.
        /// </summary>
        public void ReadEragon()
        {
            while (_continue)
            {
                try
                {
                    byte[] ReceiveBuf = new byte[2048];
                    int CountReceive = 0;
                    ushort CountPacket = 6;
                    ushort MaxPacket = 1024;
                    bool FlagCount = true;
                    while (_continue)
                    {
                        byte[] Buf = new byte[2048];
                        int CountRead = _serialPort.Read(Buf, 0, Buf.Length);
                        if (FlagLog)
                        {
                            Console.WriteLine("Recieve = " + CountRead + " byte");
                            string StrRecieve = "";
                            for (int i = 0; i < CountRead; i++)
                            {
                                StrRecieve = StrRecieve + " : " + Buf[i];
                            }
                            Console.WriteLine("StrRecieve = " + StrRecieve);
                        }
                        // Chunks are appended as read, and ReceiveBuf[0] is taken as the first
                        // command byte.
                        Array.Copy(Buf, 0, ReceiveBuf, CountReceive, CountRead);
                        CountReceive += CountRead;
                        if ((CountReceive >= CountPacket) & FlagCount)
                        {
                            FlagCount = false;
                            CountPacket = Convert.ToUInt16(CountPacket + BitConverter.ToUInt16(ReceiveBuf, 2));
                            if (CountPacket > MaxPacket)
                            {
                                CountPacket = 0;
                            }
                        }
                        if (CountPacket <= CountReceive)
                        {
                            break;
                        }
                    }

                    byte[] Data = new byte[1];
                    ushort CMD = BitConverter.ToUInt16(ReceiveBuf, 0);
                    ushort CountData = BitConverter.ToUInt16(ReceiveBuf, 2);
                    string CRCRecieve = BitConverter.ToUInt16(ReceiveBuf, 4 + CountData).ToString("x2");
                    byte[] DataCRC = new byte[CountData + 4];
                    Array.Copy(ReceiveBuf, 0, DataCRC, 0, CountData + 4);
                    string hexCRC = Crc16.ComputeChecksum(DataCRC).ToString("x2");
                    if (hexCRC == CRCRecieve)
                    {
                        // On the first valid frame while FlagNTP_CRM is set, Mode 0 stops and
                        // disables the systemd-timesyncd service through MainClass.BIN_BASH. The
                        // flag is cleared in every mode, so this runs once until the flag is set
                        // again.
                        if (FlagNTP_CRM)
                        {
                            if (MainClass.Mode == 0)
                            {
                                MainClass.BIN_BASH("/bin/systemctl stop systemd-timesyncd; /bin/systemctl disable systemd-timesyncd");
                            }
                            FlagNTP_CRM = false;
                        }
                        CMD &= 0x3FFF;
                        if (CountData > 0)
                        {
                            Data = new byte[CountData];
                            Array.Copy(ReceiveBuf, 4, Data, 0, CountData);
                        }
                        byte Repeat;
                        switch (CMD)
                        {
                            // Link status. Data[0] == 1 reports the link up: the first time, the
                            // alarm is raised for 1000, and the player stop flag is set outside
                            // modes 3 and 7. Any other value sets CountDelaySync to 10. Data[1]
                            // becomes SpeedPic, or -1 if the payload is too short. This frame is
                            // also the acknowledgement EragonSend waits for.
                            case (ushort)CMD485.Status485:
                                if (Data[0] == 1)
                                {
                                    if (!Flag485Connect)
                                    {
                                        Flag485Connect = true;
                                        MainClass.Display.SetAlarm_ON(1000);
                                    }
                                    if (MainClass.Mode != 3 && MainClass.Mode != 7)
                                    {
                                        MainClass.FlagPlayerStop = true;
                                    }
                                }
                                else
                                {
                                    MainClass.CountDelaySync = 10;
                                }
                                try
                                {
                                    SpeedPic = Data[1];
                                }
                                catch
                                {
                                    SpeedPic = -1;
                                }
                                Flag485RecieveIR = true;
                                Console.WriteLine("485 interface enable = " + Data[0].ToString() + " SpeedPic = " + SpeedPic);
                                break;
                            // Zeroing TIME_SYNC means the next adoption in Set_Time sees a changed
                            // value unless the master sends 0.
                            case (ushort)CMD485.Restart_Master:
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                MainClass.TIME_SYNC = 0;
                                Console.WriteLine("485 Restart_Master");
                                break;
                            case (ushort)CMD485.Clear_Content:
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                // Clear_Content is not handled locally; it is forwarded as a CRM
                                // command message.
                                MainClass.SendCRM_ErrorWarning("cmd", CODE_CRM.CLEAR_CONTENT_DEVICE, "CLEAR_CONTENT_DEVICE", "");
                                Console.WriteLine("485 Clear_Content");
                                break;
                            // The emergency-stop state is saved to local settings before the
                            // display and media change. The media call runs on the thread pool, so
                            // this read loop is not held up.
                            case (ushort)CMD485.Emergency_Stop_ON:
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                MainClass.SettingLocal.EmergencyStop = true;
                                MainClass.SettingLocal.SaveSettingLocal("EmergencyStop", MainClass.SettingLocal.EmergencyStop.ToString());
                                MainClass.Display.SetAlarm_ON(100);
                                Task.Run((Action)delegate
                                {
                                    MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Success.Default, NotificationType.Success));
                                });
                                Console.WriteLine("485 Emergency_Stop_ON");
                                break;
                            case (ushort)CMD485.Emergency_Stop_OFF:
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                MainClass.SettingLocal.EmergencyStop = false;
                                MainClass.SettingLocal.SaveSettingLocal("EmergencyStop", MainClass.SettingLocal.EmergencyStop.ToString());
                                MainClass.Display.SetAlarm_OFF();
                                Task.Run((Action)delegate
                                {
                                    MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Success.Default, NotificationType.Success));
                                });
                                Console.WriteLine("485 Emergency_Stop_OFF");
                                break;
                            // Player commands. Setting FlagWaitCMD485 and zeroing CountWaitCMD485
                            // stops Set_Time from adopting the master's TIME_SYNC while the
                            // command is pending. The payload is a 4-byte time at offset 0,
                            // optional UTF-8 text, then the repeat byte, so the text length is
                            // CountData - 5: a 6-byte payload carries one character.
                            case (ushort)CMD485.Play:
                            case (ushort)CMD485.Stop:
                            case (ushort)CMD485.Pause:
                            case (ushort)CMD485.GOTO:
                            case (ushort)CMD485.Prev:
                            case (ushort)CMD485.Next:
                            case (ushort)CMD485.SyncTime:
                            case (ushort)CMD485.PLAYLIST_SET_SYNC:
                            case (ushort)CMD485.PLAYLIST_SET:
                            case (ushort)CMD485.Add_Media:
                                {
                                    CountWaitCMD485 = 0;
                                    FlagWaitCMD485 = true;
                                    MainClass.FlagDellay = false;
                                    if (FLAG_Test)
                                    {
                                        Data = DecryptTest(Data, true);
                                        if (Data == null)
                                        {
                                            break;
                                        }
                                        CountData = (ushort)Data.Length;
                                    }
                                    Repeat = Data[CountData - 1];
                                    if (Repeat == CountRepeatReceive)
                                    {
                                        break;
                                    }
                                    CountRepeatReceive = Repeat;
                                    // TimeCmd is the execution time the sender put in the first 4
                                    // bytes. It is stored in CMD_SYNC.Time after the inner switch.
                                    int TimeCmd = BitConverter.ToInt32(Data, 0);
                                    switch (CMD)
                                    {
                                        case (ushort)CMD485.Play:
                                            MainClass.CMD_SYNC.code = 2102;
                                            MainClass.CMD_SYNC.data = "play";
                                            break;
                                        case (ushort)CMD485.Stop:
                                            MainClass.CMD_SYNC.code = 2102;
                                            MainClass.CMD_SYNC.data = "stop";
                                            break;
                                        case (ushort)CMD485.Pause:
                                            MainClass.CMD_SYNC.code = 2102;
                                            MainClass.CMD_SYNC.data = "pause";
                                            break;
                                        case (ushort)CMD485.Prev:
                                            MainClass.CMD_SYNC.code = 2102;
                                            MainClass.CMD_SYNC.data = "prev";
                                            break;
                                        case (ushort)CMD485.Next:
                                            MainClass.CMD_SYNC.code = 2102;
                                            MainClass.CMD_SYNC.data = "next";
                                            break;
                                        case (ushort)CMD485.SyncTime:
                                            MainClass.CMD_SYNC.code = 2102;
                                            MainClass.CMD_SYNC.data = "SyncTime";
                                            MainClass.TIME_SYNC = 0;
                                            break;
                                        // GOTO and Add_Media rebuild the player text as "goto
                                        // <text>" and "addMedia <text>", the same forms
                                        // PI_Send_Player_CMD splits on the sending side.
                                        case (ushort)CMD485.GOTO:
                                            {
                                                byte[] TextBytes = new byte[CountData - 5];
                                                Array.Copy(Data, 4, TextBytes, 0, CountData - 5);
                                                string Text = Encoding.UTF8.GetString(TextBytes);
                                                MainClass.CMD_SYNC.code = 2102;
                                                MainClass.CMD_SYNC.data = "goto " + Text;
                                                break;
                                            }
                                        case (ushort)CMD485.Add_Media:
                                            {
                                                byte[] TextBytes = new byte[CountData - 5];
                                                Array.Copy(Data, 4, TextBytes, 0, CountData - 5);
                                                string Text = Encoding.UTF8.GetString(TextBytes);
                                                MainClass.CMD_SYNC.code = 2102;
                                                MainClass.CMD_SYNC.data = "addMedia " + Text;
                                                break;
                                            }
                                        // PLAYLIST_SET_SYNC sets code 2014, stores the playlist
                                        // name, switches the playlist through
                                        // MainClass.PlayerSetPlaylist, and sets
                                        // FlagSkipSetPlaylist afterwards.
                                        case (ushort)CMD485.PLAYLIST_SET_SYNC:
                                            {
                                                MainClass.CMD_SYNC.code = 2014;
                                                byte[] TextBytes = new byte[CountData - 5];
                                                Array.Copy(Data, 4, TextBytes, 0, CountData - 5);
                                                string Text = Encoding.UTF8.GetString(TextBytes);
                                                MainClass.CMD_SYNC.data = Text;
                                                MainClass.SettingLocal.PlaylistName = Text;
                                                MainClass.PlayerSetPlaylist();
                                                MainClass.FlagSkipSetPlaylist = true;
                                                break;
                                            }
                                        // PLAYLIST_SET loads the list directly, with code 0. The
                                        // last SetPlayList argument is false only in Mode 0 for
                                        // the CRM path ending in playlist.txt. On success the
                                        // player gets goto 1, then play after 500 ms; on failure
                                        // the default logo is shown. The name is saved either way.
                                        case (ushort)CMD485.PLAYLIST_SET:
                                            {
                                                MainClass.CMD_SYNC.code = 0;
                                                byte[] TextBytes = new byte[CountData - 5];
                                                Array.Copy(Data, 4, TextBytes, 0, CountData - 5);
                                                string Text = Encoding.UTF8.GetString(TextBytes);
                                                MainClass.CMD_SYNC.data = Text;
                                                bool FlagSet = false;
                                                if (MainClass.Mode == 0 && Text == MainClass.SettingLocal.PathPlaylistsCRM + "playlist.txt")
                                                {
                                                    FlagSet = MainClass.PlayList.SetPlayList(Text, MainClass.SettingLocal.FilePathForPlaylist, MainClass.SettingLocal.FilePathForMedia, MainClass.VLC, false);
                                                }
                                                else
                                                {
                                                    FlagSet = MainClass.PlayList.SetPlayList(Text, MainClass.SettingLocal.FilePathForPlaylist, MainClass.SettingLocal.FilePathForMedia, MainClass.VLC, true);
                                                }
                                                if (FlagSet)
                                                {
                                                    // CountMediaPlay is the last index of
                                                    // PlayList.ListForPlay, so 5 items give 4.
                                                    MainClass.CountMediaPlay = PlayList.ListForPlay.Length - 1;
                                                    MainClass.VLC.Send("goto 1");
                                                    Thread.Sleep(500);
                                                    MainClass.VLC.Send("play");
                                                    MainClass.Display.Display_OFF = false;
                                                    MainClass.Display.BlinkOn();
                                                    Task.Run((Action)delegate
                                                    {
                                                        MainClass.ClearRAM_MEMORY(2000);
                                                    });
                                                }
                                                else
                                                {
                                                    MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Logo.Default, NotificationType.Default));
                                                }
                                                MainClass.SettingLocal.PlaylistName = Text;
                                                break;
                                            }
                                        default:
                                            MainClass.CMD_SYNC.data = "1";
                                            break;
                                    }
                                    MainClass.CMD_SYNC.Time = Convert.ToInt64(TimeCmd);
                                    Console.WriteLine("485 CMD Player send = " + MainClass.CMD_SYNC.data);
                                    break;
                                }
                            // Motor commands run the send-and-wait on the thread pool. EragonSend
                            // waits for a Status485 frame that only this loop receives, so calling
                            // it inline here would make every attempt time out.
                            case (ushort)CMD485.Motor_ON:
                                if (FLAG_Test)
                                {
                                    Data = DecryptTest(Data, false);
                                    if (Data == null)
                                    {
                                        break;
                                    }
                                    CountData = (ushort)Data.Length;
                                }
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                Task.Run((Func<bool>)delegate
                                {
                                    return Eragon_Motor_On();
                                });
                                Console.WriteLine("485 MOTOR - ON");
                                break;
                            case (ushort)CMD485.Motor_OFF:
                                if (FLAG_Test)
                                {
                                    Data = DecryptTest(Data, false);
                                    if (Data == null)
                                    {
                                        break;
                                    }
                                    CountData = (ushort)Data.Length;
                                }
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                Task.Run((Func<bool>)delegate
                                {
                                    return Eragon_Motor_Off();
                                });
                                Console.WriteLine("485 MOTOR - OFF");
                                break;
                            // Key check. The first two payload bytes are the CRC16 of the master's
                            // key. If they differ from the CRC16 of the local KeyPi, an empty
                            // Valid_Key frame is sent back, which PI_Valid_Key on the master
                            // detects.
                            case (ushort)CMD485.Valid_Key:
                                if (FLAG_Test)
                                {
                                    Data = DecryptTest(Data, false);
                                    if (Data == null)
                                    {
                                        break;
                                    }
                                    CountData = (ushort)Data.Length;
                                }
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                if (BitConverter.ToUInt16(Data, 0) != Crc16.ComputeChecksum(KeyPi))
                                {
                                    PIC_Send_Valid_Key();
                                }
                                Console.WriteLine("485 Valid_Key");
                                break;
                            // Status requests are answered with the local name. "H-R" is prepended
                            // because the sending methods drop the first three characters again.
                            case (ushort)CMD485.Get_Error_Eragon:
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                Console.WriteLine("485 Get_Status_Eragon");
                                Eragon_Send_Error("H-R" + DeviceName);
                                break;
                            case (ushort)CMD485.Get_Error_PIC:
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                PIC_Send_Error("H-R" + DeviceName);
                                Console.WriteLine("485 Get_Status_PIC");
                                break;
                            // Power commands are only deduplicated and logged here.
                            case (ushort)CMD485.Power_ON:
                                if (FLAG_Test)
                                {
                                    Data = DecryptTest(Data, false);
                                    if (Data == null)
                                    {
                                        break;
                                    }
                                    CountData = (ushort)Data.Length;
                                }
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                Console.WriteLine("485 POWER - ON");
                                break;
                            case (ushort)CMD485.Power_OFF:
                                if (FLAG_Test)
                                {
                                    Data = DecryptTest(Data, false);
                                    if (Data == null)
                                    {
                                        break;
                                    }
                                    CountData = (ushort)Data.Length;
                                }
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                Console.WriteLine("485 POWER - OFF");
                                break;
                            // FlagDellay is cleared before the repeat check, so a repeated frame
                            // clears it too. Diagnostics start only when low speed is not flagged
                            // and diagnostics are not already on.
                            case (ushort)CMD485.Diagnostic_ON:
                                MainClass.FlagDellay = false;
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                if (!MainClass.flagLowSpeed && !FlagDiagnostic)
                                {
                                    FlagDiagnostic = true;
                                    MainClass.DiagnosticSetPlaylist();
                                    MainClass.Display.Display_OFF = false;
                                    MainClass.Display.BlinkOn();
                                    MainClass.FlagBlinkOn = false;
                                }
                                Console.WriteLine("485 Diagnostic - ON");
                                break;
                            // Leaving diagnostics restores the mode's playlist through
                            // SetModePlaylist, under the same low-speed condition.
                            case (ushort)CMD485.Diagnostic_OFF:
                                MainClass.FlagDellay = false;
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                if (!MainClass.flagLowSpeed && FlagDiagnostic)
                                {
                                    FlagDiagnostic = false;
                                    MainClass.SetModePlaylist();
                                }
                                Console.WriteLine("485 Diagnostic - OFF");
                                break;
                            // The RPM is in the first two payload bytes. It must pass
                            // FWSetting.Check_RPM and lie strictly between RPM_MIN and RPM_MAX,
                            // and no adjustment may already be running (FlagWaitSpeed). The
                            // adjustment itself runs on the thread pool.
                            case (ushort)CMD485.Set_RPM:
                                {
                                    Repeat = Data[CountData - 1];
                                    if (Repeat == CountRepeatReceive)
                                    {
                                        break;
                                    }
                                    CountRepeatReceive = Repeat;
                                    ushort SetRPM = BitConverter.ToUInt16(Data, 0);
                                    if (FWSetting.Check_RPM(SetRPM))
                                    {
                                        if (SetRPM > RPM_MIN && SetRPM < RPM_MAX)
                                        {
                                            if (!FlagWaitSpeed)
                                            {
                                                Task.Run((Action)delegate
                                                {
                                                    Eragon_SEND_RPM(SetRPM, true);
                                                });
                                            }
                                            else
                                            {
                                                Console.WriteLine("485 SetRPM Buzy");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("Set 485 SETTING_SPEED Error = not on the list");
                                    }
                                    Console.WriteLine("485 SetRPM = " + SetRPM);
                                    break;
                                }
                            // R, G and B are the first three payload bytes. The display is
                            // reinitialized only when one of them differs from the stored value,
                            // and Brightness is then saved as -1.
                            case (ushort)CMD485.Set_Brightness:
                                {
                                    Repeat = Data[CountData - 1];
                                    if (Repeat == CountRepeatReceive)
                                    {
                                        break;
                                    }
                                    CountRepeatReceive = Repeat;
                                    byte R = Data[0];
                                    byte G = Data[1];
                                    byte B = Data[2];
                                    Console.WriteLine("485 Set_Brightness = " + R + ":" + G + ":" + B);
                                    try
                                    {
                                        if (MainClass.SettingLocal.R != R || MainClass.SettingLocal.G != G || MainClass.SettingLocal.B != B)
                                        {
                                            MainClass.Display.InitBrightnessDisplay(R, G, B);
                                            Console.WriteLine("Set Color OK");
                                            if (MainClass.SettingLocal.Brightness != -1)
                                            {
                                                MainClass.SettingLocal.Brightness = -1;
                                                MainClass.SettingLocal.SaveSettingLocal("Brightness", Convert.ToString(MainClass.SettingLocal.Brightness));
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        Console.WriteLine("Error Set Color");
                                    }
                                    break;
                                }
                            // The percentage must pass FWSetting.Check_Brightness. The display is
                            // then reinitialized with the stored R, G and B; the percent itself is
                            // not passed to InitBrightnessDisplay.
                            case (ushort)CMD485.Set_Brightness_Percent:
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                try
                                {
                                    CountRepeatReceive = Repeat;
                                    ushort Percent = BitConverter.ToUInt16(Data, 0);
                                    Console.WriteLine("485 Set_Brightness_Percent = " + Percent);
                                    if (FWSetting.Check_Brightness(Percent))
                                    {
                                        MainClass.Display.InitBrightnessDisplay(MainClass.SettingLocal.R, MainClass.SettingLocal.G, MainClass.SettingLocal.B);
                                        Console.WriteLine("Set Color OK");
                                    }
                                    else
                                    {
                                        Console.WriteLine("Set 485 Brightness_Percent Error = not on the list");
                                    }
                                }
                                catch
                                {
                                    Console.WriteLine("Error 485 Set_Brightness_Percent");
                                }
                                break;
                            // Only modes 0 and 1 are accepted. In Mode 3 the running mode is left
                            // as it is, but the requested mode is still saved. A failed SetMode
                            // clears FlagSetModeSuccess and shows the error media for 2000.
                            case (ushort)CMD485.Set_Mode:
                                {
                                    Repeat = Data[CountData - 1];
                                    if (Repeat == CountRepeatReceive)
                                    {
                                        break;
                                    }
                                    CountRepeatReceive = Repeat;
                                    byte Mode = Data[0];
                                    if (Mode == 0 || Mode == 1)
                                    {
                                        if (MainClass.Mode != 3)
                                        {
                                            MainClass.SettingLocal.ModeFile = Mode;
                                            MainClass.FlagSetModeSuccess = true;
                                            if (!MainClass.SetMode(Mode))
                                            {
                                                MainClass.FlagSetModeSuccess = false;
                                                Task.Run((Action)delegate
                                                {
                                                    MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Error.Default, NotificationType.Error), 2000);
                                                });
                                            }
                                        }
                                        MainClass.SettingLocal.SaveSettingLocal("Mode", Mode.ToString());
                                    }
                                    Console.WriteLine("485 Set Mode = " + Mode);
                                    break;
                                }
                            case (ushort)CMD485.Get_Name:
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                CountRepeatReceive = Repeat;
                                Eragon_SEND_Name("H-R" + DeviceName);
                                Console.WriteLine("PIC Get_Name");
                                break;
                            // Key delivery. The payload, minus its trailing repeat byte, goes
                            // through MainClass.DigitalSign485.myRsa.PublicDecryption and becomes
                            // KeyPi. KeyPi must be assigned before Eragon_SEND_Key, because the
                            // send worker transmits KeyPi, not its argument. No repeat check is
                            // made.
                            case (ushort)CMD485.Transmit_Key:
                                {
                                    byte[] KeyEncrypt = new byte[Data.Length - 1];
                                    Array.Copy(Data, 0, KeyEncrypt, 0, Data.Length - 1);
                                    byte[] Key = MainClass.DigitalSign485.myRsa.PublicDecryption(KeyEncrypt);
                                    Console.WriteLine("485 Transmit_Key");
                                    Thread.Sleep(100);
                                    KeyPi = Key;
                                    Eragon_SEND_Key(Key);
                                    break;
                                }
                            // Set_AngleF is relative: the signed 16-bit deviation is added to the
                            // current display angle, so 90 and -10 give 80. Set_Angle below sets
                            // the angle absolutely.
                            case (ushort)CMD485.Set_AngleF:
                                {
                                    if (FLAG_Test)
                                    {
                                        Data = DecryptTest(Data, true);
                                        if (Data == null)
                                        {
                                            break;
                                        }
                                        CountData = (ushort)Data.Length;
                                    }
                                    Repeat = Data[CountData - 1];
                                    if (Repeat == CountRepeatReceive)
                                    {
                                        break;
                                    }
                                    CountRepeatReceive = Repeat;
                                    short Deviation = BitConverter.ToInt16(Data, 0);
                                    int Angle = MainClass.Display.Angle + Convert.ToInt32(Deviation);
                                    MainClass.Display.Rotation(Angle);
                                    Console.WriteLine("485 Set_AngleF - " + Angle);
                                    break;
                                }
                            case (ushort)CMD485.Set_Angle:
                                {
                                    if (FLAG_Test)
                                    {
                                        Data = DecryptTest(Data, true);
                                        if (Data == null)
                                        {
                                            break;
                                        }
                                        CountData = (ushort)Data.Length;
                                    }
                                    Repeat = Data[CountData - 1];
                                    if (Repeat == CountRepeatReceive)
                                    {
                                        break;
                                    }
                                    CountRepeatReceive = Repeat;
                                    int Angle = Convert.ToInt32(BitConverter.ToInt16(Data, 0));
                                    MainClass.Display.Rotation(Angle);
                                    Console.WriteLine("485 Set_Angle - " + Angle);
                                    break;
                                }
                            // Time-sync frame. This case reads a double timestamp at payload
                            // offset 0, TIME_SYNC at 8, an address count at 12, a byte count at 14
                            // and a flag byte at 16. Like Status485, it marks the link up (alarm
                            // on the first time) and sets the player stop flag outside modes 3 and
                            // 7.
                            case (ushort)CMD485.Set_Time:
                                {
                                    if (!Flag485Connect)
                                    {
                                        Flag485Connect = true;
                                        MainClass.Display.SetAlarm_ON(1000);
                                    }
                                    if (MainClass.Mode != 3 && MainClass.Mode != 7)
                                    {
                                        MainClass.FlagPlayerStop = true;
                                    }
                                    // The first sample of a round clears
                                    // TimeSyncClient.SetTimeNTP.
                                    if (CountSetTime == 0)
                                    {
                                        TimeSyncClient.SetTimeNTP = false;
                                    }
                                    // The whole frame without the start byte (header, payload and
                                    // CRC) is scanned for set bits.
                                    byte[] Packet = new byte[CountData + 6];
                                    Array.Copy(ReceiveBuf, 0, Packet, 0, CountData + 6);
                                    double TimeStamp = BitConverter.ToDouble(Data, 0);
                                    BitArray Bits = new BitArray(Packet);
                                    int CountOne = 0;
                                    for (int i = 0; i < Bits.Length; i++)
                                    {
                                        if (Bits[i])
                                        {
                                            CountOne++;
                                        }
                                    }
                                    ushort CountAddr = BitConverter.ToUInt16(Data, 12);
                                    ushort CountBytes = BitConverter.ToUInt16(Data, 14);
                                    // With 1 address, 17 counted bytes and 115200 baud this gives
                                    // 30 + 2.5 + 23 * 10000 / 115200, about 34.5.
                                    TimeDelayTx = 30f + TransmitPause_For_one_Addr * CountAddr + (CountBytes + 6) * 10000f / BaudRate;//задержка передачи
                                    // Set bits weigh 2.25 and clear bits 1.125. A 24-byte frame
                                    // with 80 set bits gives 180 + 112 * 1.125 = 306, plus 34.5,
                                    // which is 340.5. Adding 0.5 and converting gives 341, which
                                    // is added to the timestamp before conversion to DateTime.
                                    float TimeTransmit = CountOne * 2.25f + (Bits.Length - CountOne) * 1.125f + TimeDelayTx;
                                    TimeStamp += Convert.ToInt32(TimeTransmit + 0.5f);
                                    DateTime TimeMaster = MainClass.ConvertFromUnixTimestamp(TimeStamp);
                                    // Past the end of Delta the index restarts at 0 and
                                    // FlagBuzy485 is cleared, which lets the evaluation below run
                                    // again.
                                    if (CountSetTime > Delta.Length - 1)
                                    {
                                        CountSetTime = 0;
                                        TimeSyncClient.FlagBuzy485 = false;
                                    }
                                    // Each sample is local UTC minus the master time corrected for
                                    // the estimated transmit time.
                                    Delta[CountSetTime] = DateTime.UtcNow - TimeMaster;
                                    CountSetTime++;
                                    TimeSyncClient.SetTime485 = true;
                                    MainClass.SetTime485_OK = true;
                                    // After CountSync485 samples, and when TimeSyncClient is not
                                    // busy, Delta goes to SyncSetTime485 (only while
                                    // MainClass.FlagLoadMode is set) and the count restarts.
                                    // Flag485Sync follows SetTime485 as it stands after that call.
                                    if (CountSetTime >= TimeSyncClient.CountSync485 && !TimeSyncClient.FlagBuzy485)
                                    {
                                        if (MainClass.FlagLoadMode)
                                        {
                                            TimeSyncClient.SyncSetTime485(Delta);
                                        }
                                        if (TimeSyncClient.SetTime485)
                                        {
                                            Flag485Sync = true;
                                        }
                                        CountSetTime = 0;
                                    }
                                    // TIME_SYNC from the master is adopted only when no player
                                    // command is pending, on every third such frame, and only if
                                    // it differs from the current value.
                                    int TimeSync = BitConverter.ToInt32(Data, 8);
                                    if (!FlagWaitCMD485)
                                    {
                                        CountWaitCMD485++;
                                        if (CountWaitCMD485 > 2)
                                        {
                                            CountWaitCMD485 = 0;
                                            if (MainClass.TIME_SYNC != Convert.ToInt64(TimeSync))
                                            {
                                                MainClass.TIME_SYNC = Convert.ToInt64(TimeSync);
                                                Console.WriteLine("Sync Time Srt  TIME_SYNC = " + MainClass.TIME_SYNC);
                                            }
                                        }
                                    }
                                    // When bit 0 of payload byte 16 is clear, the post-command
                                    // delay state ends and all devices are logged as synced.
                                    if (((Data[16] & 1) == 0) && MainClass.FlagDellay)
                                    {
                                        MainClass.FlagDellay = false;
                                        Console.WriteLine("!!!Sync All Devices - OK!!!");
                                    }
                                    break;
                                }
                            // Ping counts only frames whose repeat counter is new.
                            case (ushort)CMD485.Ping:
                                Repeat = Data[CountData - 1];
                                if (Repeat == CountRepeatReceive)
                                {
                                    break;
                                }
                                countPing++;
                                CountRepeatReceive = Repeat;
                                Console.WriteLine("485 Ping - " + countPing);
                                break;
                            // The activation text is the payload without the repeat byte, split on
                            // ';' into SSID, password and email. Fewer than three parts throw, and
                            // the frame is dropped. The data is forwarded as JSON in CRM message
                            // 4061.
                            case (ushort)CMD485.Activation:
                                {
                                    byte[] TextBytes = new byte[CountData - 1];
                                    Array.Copy(Data, 0, TextBytes, 0, CountData - 1);
                                    string Text = Encoding.UTF8.GetString(TextBytes);
                                    string[] Parts = Text.Split(';');
                                    Repeat = Data[CountData - 1];
                                    if (Repeat == CountRepeatReceive)
                                    {
                                        break;
                                    }
                                    CountRepeatReceive = Repeat;
                                    ActivationClass Activation = new ActivationClass();
                                    Activation.ActivationConfig.Ssid = Parts[0];
                                    Activation.ActivationConfig.Password = Parts[1];
                                    Activation.ActivationConfig.Email = Parts[2];
                                    Text = Activation.GetJSON_String(Activation.ActivationConfig);
                                    MainClass.SendCRM_ErrorWarning("cmd", 4061, "WALL_ACTIVATE_DEVICE", Text);
                                    Console.WriteLine("485 Activation Ssid = " + Activation.ActivationConfig.Ssid + "; Email = " + Activation.ActivationConfig.Email);
                                    break;
                                }
                            // Networks arrive as ssid;password;type triples, so six parts give two
                            // entries. A part count that is not a multiple of three makes the loop
                            // index past the array, and the outer catch drops the frame.
                            case (ushort)CMD485.Set_Networks:
                                {
                                    byte[] TextBytes = new byte[CountData - 1];
                                    Array.Copy(Data, 0, TextBytes, 0, CountData - 1);
                                    string Text = Encoding.UTF8.GetString(TextBytes);
                                    string[] Parts = Text.Split(';');
                                    Repeat = Data[CountData - 1];
                                    if (Repeat == CountRepeatReceive)
                                    {
                                        break;
                                    }
                                    CountRepeatReceive = Repeat;
                                    NetworksClass Networks = new NetworksClass();
                                    Networks.NetworksConfig.NetworksINFO = new NetworksConfigClass.StructNetwork[Parts.Length / 3];
                                    int countPart = 0;
                                    int countNet = 0;
                                    while (countPart < Parts.Length)
                                    {
                                        Networks.NetworksConfig.NetworksINFO[countNet].Ssid = Parts[countPart];
                                        Networks.NetworksConfig.NetworksINFO[countNet].Password = Parts[countPart + 1];
                                        Networks.NetworksConfig.NetworksINFO[countNet].WifiType = Parts[countPart + 2];
                                        countPart += 3;
                                        countNet++;
                                    }
                                    Text = Networks.GetJSON_String(Networks.NetworksConfig);
                                    MainClass.SendCRM_ErrorWarning("cmd", CODE_CRM.SYNC_NETWORKS_DEVICE, "SYNC_NETWORKS_DEVICE", Text);
                                    foreach (NetworksConfigClass.StructNetwork item in Networks.NetworksConfig.NetworksINFO)
                                    {
                                        Console.WriteLine("485 Set_Networks Ssid = " + item.Ssid + "; WifiType = " + item.WifiType);
                                    }
                                    break;
                                }
                        }
                    }
                    else if (FlagLog)
                    {
                        Console.WriteLine("********************************");
                        Console.WriteLine("Error CRC  CRCRecieve!=hexCRC : " + CRCRecieve + " != " + hexCRC);
                        Console.WriteLine("********************************");
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Builds and writes one frame: command and length (2 bytes each), at most count payload
        /// bytes, a CRC16 over those count + 4 bytes, and a leading 0x55. The frame is built as hex
        /// text and converted by StringToByteArray. On a little-endian host, command 0x000B, count
        /// 1 and data 07 give 0b00 0100 07 before the CRC.
        /// </summary>
        public void Send(ushort count, ushort CMD, byte[] Data)
        {
            string strSend = "";
            byte[] Bytes = BitConverter.GetBytes(CMD);
            strSend = strSend + Bytes[0].ToString("x2") + Bytes[1].ToString("x2");
            Bytes = BitConverter.GetBytes(count);
            strSend = strSend + Bytes[0].ToString("x2") + Bytes[1].ToString("x2");
            short CountData = 0;
            if (Data != null)
            {
                foreach (byte item in Data)
                {
                    strSend += item.ToString("x2");
                    CountData++;
                    // Stops after count bytes, so bytes in Data beyond count are not sent.
                    if (CountData == count)
                    {
                        break;
                    }
                }
            }
            byte[] SendBytes = StringToByteArray(strSend);
            byte[] DataCRC = new byte[count + 4];
            Array.Copy(SendBytes, 0, DataCRC, 0, count + 4);
            Bytes = BitConverter.GetBytes(Crc16.ComputeChecksum(DataCRC));
            strSend = strSend + Bytes[0].ToString("x2") + Bytes[1].ToString("x2");
            // The start byte is added after the CRC, so it is not covered by it.
            strSend = "55" + strSend;
            if (FlagLog)
            {
                Console.WriteLine("SendByte = " + strSend);
            }
            try
            {
                byte[] Packet = StringToByteArray(strSend);
                // The transceiver switches to transmit before the write, and back to receive once
                // RS485_Direction_Set has waited for the frame to leave the port.
                RS485_Direction_Set(RS485_Direction.Write, Packet.Length);
                _serialPort.Write(Packet, 0, Packet.Length);
                RS485_Direction_Set(RS485_Direction.Read, Packet.Length);
            }
            catch { }
        }

        /// <summary>
        /// Drives the transceiver direction through the sysfs GPIO value file; if that file does
        /// not exist nothing changes. Switching to Read first sleeps for the frame's wire time at
        /// 10 bits per byte, plus 2 ms. For 20 bytes at 115200 baud: 200000 / 115200 = 1.74, plus
        /// 2, truncated to 3 ms.
        /// </summary>
        private void RS485_Direction_Set(RS485_Direction Direction, int CountByte)
        {
            string rs485_Direction = "/sys/class/gpio/gpio7/value";
            try
            {
                if (File.Exists(rs485_Direction))
                {
                    if (Direction == RS485_Direction.Write)
                    {
                        File.WriteAllText(rs485_Direction, "1");
                    }
                    else
                    {
                        Thread.Sleep((int)(((float)(CountByte * 10 * 1000) / (float)_serialPort.BaudRate) + 2));
                        File.WriteAllText(rs485_Direction, "0");
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Optionally AES-decrypts with KeyPi, then reads an address header: a 2-byte count
        /// followed by 4-byte addresses. It returns the bytes after the header if any address
        /// equals DeviceName or the broadcast name without its prefix, and null otherwise. A count
        /// of 2 in a 20-byte buffer leaves 20 - 8 - 2 = 10 bytes, with the repeat byte still last.
        /// </summary>
        private byte[] DecryptTest(byte[] RecieveData, bool FlagDecrypt)
        {
            if (FlagDecrypt)
            {
                RecieveData = CryptPI.DecryptAES(RecieveData, KeyPi);
            }

            ushort countDecrypt = BitConverter.ToUInt16(RecieveData, 0);
            uint[] decryptNAME = new uint[countDecrypt];

            bool Flag = false;

            for (int i = 0; i < countDecrypt; i++)
            {
                decryptNAME[i] = BitConverter.ToUInt32(RecieveData, 2 + (i * 4));
                if ((decryptNAME[i].ToString() == DeviceName) || (decryptNAME[i].ToString() == DeviceName_Broadcast.Substring(3)))
                {
                    Flag = true;
                }
            }

            // If the header claims more addresses than the buffer holds, BitConverter throws out
            // of here and ReadEragon's catch drops the frame.
            byte[] Data = new byte[RecieveData.Length - (countDecrypt * 4) - 2];

            if (Flag)
            {
                System.Array.Copy(RecieveData, countDecrypt * 4 + 2, Data, 0, Data.Length);
            }
            else
            {
                Data = null;
                return null;
            }

            return Data;
        }
        bool Flag485;
        /// <summary>
        /// Sends a command and waits for a Status485 acknowledgement, up to reply attempts. Each
        /// attempt sends once through Eragon_SEND_CMD_NO_ENCRYPT, which itself sleeps delay485,
        /// then polls 20 times at Sleep / 20 ms; Sleep 300 gives 15 ms steps. Each attempt carries
        /// a new repeat counter, so the receiver treats a retry as a new command.
        /// </summary>
        private bool EragonSend(ushort CMD, byte[] Data, int Sleep, int reply)
        {
            try
            {
                // Resets the shared frame count that ReadPI and the bootloader helpers use.
                ReceiveCount = 0;
                int countCycle = Sleep / 20;
                if (countCycle < 1)
                {
                    countCycle = 1;
                }
                while (reply > 0)
                {
                    Flag485RecieveIR = false;
                    Eragon_SEND_CMD_NO_ENCRYPT(CMD, Data, 1);
                    for (int i = 0; i < 20; i++)//ожидание
                    {
                        Thread.Sleep(countCycle);
                        if (Flag485RecieveIR)
                        {
                            break;
                        }
                    }
                    // Without an acknowledgement, one attempt is used up and the next starts after
                    // 100 ms. Ten attempts at 300 can take about 10 * (350 + 300 + 100) ms,
                    // roughly 7.5 s.
                    if (Flag485RecieveIR == false)
                    {
                        reply--;//не получен ответ повторяем
                        Thread.Sleep(100);
                        continue;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch
            {

            }
            // Also reached after an exception, which counts as failure.
            return false;
        }

        /// <summary>
        /// Up to 10 acknowledged attempts. On success Flag_Motor_Off is cleared, and the alarm is
        /// raised on the thread pool for MainClass.TimeOutMotorStart.
        /// </summary>
        public override bool Eragon_Motor_On()
        {
            if (!EragonSend((ushort)CMD485.Motor_ON, null, 300, 10))
            {
                Console.WriteLine("Error 485 Eragon_Motor_On");
                return false;
            }
            Flag_Motor_Off = false;
            Task.Run((Action)delegate 
            {
                MainClass.Display.SetAlarm_ON(MainClass.TimeOutMotorStart);
            });/// Так лучше не надо !!!
            return true;
        }

        /// <summary>
        /// The alarm is lowered before sending. If no attempt is acknowledged, it is raised again
        /// for 100 and false is returned.
        /// </summary>
        public override bool Eragon_Motor_Off()
        {
            MainClass.Display.SetAlarm_OFF();
            if (!EragonSend((ushort)CMD485.Motor_OFF, null, 300, 10))
            {
                Console.WriteLine("Error 485 Eragon_Motor_Off");
                Task.Run((Action)delegate
                {
                    MainClass.Display.SetAlarm_ON(100);
                });/// Так надо !!!
                return false;
            }
            Flag_Motor_Off = true;
            return true;
        }

        /// <summary>
        /// The name loses its 3-character prefix and is sent as a 32-bit number. A non-numeric
        /// remainder makes Convert.ToUInt32 throw out of this method.
        /// </summary>
        public override bool Eragon_SEND_Name(string Name)
        {
            Name = Name.Substring(3);
            byte[] NAME = BitConverter.GetBytes(Convert.ToUInt32(Name));
            if (!EragonSend((ushort)CMD485.Set_Name, NAME, 300, 10))
            {
                Console.WriteLine("Error 485 Eragon_SEND_Name");
                return false;
            }
            return true;
        }

        /// <summary>
        /// One speed byte, sent with up to 10 acknowledged attempts at 300.
        /// </summary>
        public override bool Eragon_SET_SPEED(byte SPEED)
        {
            byte[] Speed = { SPEED };
            if (!EragonSend((ushort)CMD485.Set_Speed, Speed, 300, 10))
            {
                Console.WriteLine("Error 485 Eragon_SET_SPEED");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closed-loop speed setting. With Mutex485CMD held and FlagWaitSpeed set, up to 10 rounds
        /// read the speed. Within 1 % of the target, RPM_SET is saved and the method returns.
        /// Otherwise SpeedPic moves one step, the effect of that step is measured after 2 s, and
        /// the measured change is used as the gain for a correction. Every return path releases the
        /// mutex on this thread and clears FlagWaitSpeed.
        /// </summary>
        public override void Eragon_SEND_RPM(float RPM, bool FlagMedia)
        {
            FlagWaitSpeed = true;
            Mutex485CMD.WaitOne(30000);
            MainClass.Display.SetAlarm_OFF();

            // Alarm duration passed to SetAlarm_ON on every exit.
            int Delay = 12000;

            int SpeedKorrect = 1;//корректирование скорости в импульсах

            bool FlagSpeedUP = false;//Определения направления скорости True - больше False - меньше
            int calculateSpeed;
            float Speed_Now = 0, DifferenceSpeed = 0;
            // Clamped target: 1200 becomes 1000 and 400 becomes 500.
            if(RPM < RPM_MIN)
            {
                RPM = RPM_MIN;
            }
            if (RPM > RPM_MAX)
            {
                RPM = RPM_MAX;
            }
            // With FlagMedia the waiting media is shown now, and the result media at the end.
            if (FlagMedia)
            {
                MainClass.FlagSDCard = true;
                Task.Run((Action)delegate
                {
                    MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Wait.Default, NotificationType.Wait), 100);//СТАВИТ ВИДЕО
                });/// Так надо !!!
            }
            for (byte reply = 0; reply < 10; reply++) //кол-во попыток выставить скорость
            {
                try
                {
                    MainClass.SettingLocal.RPM_SET = Convert.ToUInt16(RPM);
                    float Speed_NOW = MainClass.Display.Read_RPM_NEW();

                    // The tolerance is 1 % of the target, so 8 rpm for 800.
                    if (Math.Abs(Speed_NOW - RPM) > RPM * 0.01)//отличие в скорости
                    {
                        Console.WriteLine("RPM = " + Speed_NOW + " should be correct");
                        // A zero or negative reading ends the adjustment with the error media and
                        // the alarm.
                        if (Speed_NOW <= 0)// показание HALL должно быть больше 0
                        {
                            Console.WriteLine("Error Read RPM or MotorOff");
                            Speed_Now = MainClass.Display.Read_RPM_NEW();
                            Console.WriteLine("RPM_NOW = " + Speed_Now);
                            Mutex485CMD.ReleaseMutex();
                            FlagWaitSpeed = false;
                            if (FlagMedia)
                            {
                                Task.Run((Action)delegate 
                                {
                                    MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Error.Default, NotificationType.Error), 100);//СТАВИТ ВИДЕО на СТОП
                                });/// Так надо !!!
                            }
                            Task.Run((Action)delegate {
                                MainClass.Display.SetAlarm_ON(Delay);
                                });/// Так надо !!!
                            return;
                        }

                        // The one-step nudge moves SpeedPic toward SpeedPos. FlagSpeedUP records
                        // an upward step, so the low-speed branch can undo it.
                        if (SpeedPic >= 0)//обработка значения полученного скоростного оборота
                        {
                            if (SpeedPic < SpeedPos)
                            {
                                SpeedPic = (SpeedPic + SpeedKorrect);
                                FlagSpeedUP = true;
                            }
                            else
                            {
                                SpeedPic = (SpeedPic - SpeedKorrect);
                            }
                        }

                        if ((SpeedPic < 0) || (SpeedPic > 0xFF))//если SpeedPic<0 или SpeedPic>255 - уход за пределы
                        {
                            Console.WriteLine("Error Read SpeedPic");
                            Speed_Now = MainClass.Display.Read_RPM_NEW();
                            Console.WriteLine("RPM_NOW = " + Speed_Now);
                            Mutex485CMD.ReleaseMutex();
                            FlagWaitSpeed = false;
                            if (FlagMedia)
                            {
                                Task.Run((Action)delegate 
                                {
                                    MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Error.Default, NotificationType.Error), 100);//СТАВИТ ВИДЕО на СТОП
                                });/// Так надо !!!
                            }
                            Task.Run((Action)delegate {
                                MainClass.Display.SetAlarm_ON(Delay);
                            });/// Так надо !!!
                            return;
                        }



                        // Speed_NOW is the reading before the nudge and Speed_Now the one 2 s
                        // after it; their difference is the speed change one step produced. A
                        // reading above 2000 is taken as RPM_MIN.
                        if (Eragon_SET_SPEED((byte)SpeedPic))
                        {
                            Thread.Sleep(2000);//для того чтобы все раскрутилось
                            Speed_Now = MainClass.Display.Read_RPM_NEW();
                            if (Speed_Now > 2000)
                            {
                                Speed_Now = RPM_MIN;
                            }
                            DifferenceSpeed = Math.Abs(Speed_NOW - Speed_Now);//разница
                            // If the step set the low-speed flag, it is undone, reported as an
                            // error, and the method returns.
                            if (MainClass.flagLowSpeed)
                            {///Если нонимаем скорость больше мин то неправильное расчитали попробуем еще раз
                                Console.WriteLine("Error Cant change Speed");
                                if (FlagSpeedUP)
                                {
                                    SpeedPic -= SpeedKorrect;
                                }
                                else
                                {
                                    SpeedPic += SpeedKorrect;
                                }
                                Eragon_SET_SPEED((byte)SpeedPic);//то что ранее расчитали
                                Thread.Sleep(2000);
                                Speed_Now = MainClass.Display.Read_RPM_NEW();
                                Console.WriteLine("RPM_NOW = " + Speed_Now);
                                Mutex485CMD.ReleaseMutex();
                                FlagWaitSpeed = false;
                                if (FlagMedia)
                                {
                                    Task.Run((Action)delegate 
                                    {
                                        MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Error.Default, NotificationType.Error), 100);//СТАВИТ ВИДЕО на СТОП
                                    });/// Так надо !!!
                                }
                                Task.Run((Action)delegate 
                                {
                                    MainClass.Display.SetAlarm_ON(Delay);
                                });/// Так надо !!!
                                return;
                            }

                            // The gain is clamped to 8..50 rpm per step, which bounds each
                            // correction: a 4 rpm change counts as 8.
                            if ((DifferenceSpeed / (float)SpeedKorrect) < 8)//проверка min отличия в скорости полученных относительно установленных
                            {
                                DifferenceSpeed = 8;
                            }

                            if ((DifferenceSpeed / (float)SpeedKorrect) > 50)//макс отличия в скорости полученных от установленных
                            {
                                DifferenceSpeed = 50;
                            }

                            // Steps needed = (target - current) / gain. For target 800, reading
                            // 690 and gain 10 that is 11; since it is positive, SpeedPic drops by
                            // 11. In this loop a lower SpeedPic is used to raise the speed.
                            calculateSpeed = Convert.ToInt32(((RPM - Speed_Now) * (float)SpeedKorrect) / DifferenceSpeed);//расчет скорости в пульсах для установки

                            if (calculateSpeed > 0)
                            {
                                SpeedPic -= Convert.ToInt32(Math.Abs(calculateSpeed * (float)1)); //расчет скорости для повтора
                            }
                            else
                            {
                                SpeedPic += Convert.ToInt32(Math.Abs(calculateSpeed * (float)1)); //расчет скорости для повтора
                            }

                            // A result at or beyond 0 or 255 is not sent, and the next round
                            // starts from it.
                            if ((SpeedPic >= 255) || (SpeedPic <= 0))//если SpeedPic>=255 не верно расчитали - заново расчет скорости
                            {
                                Console.WriteLine("Error Calculate SpeedPic");
                                continue;
                            }

                            Eragon_SET_SPEED((byte)SpeedPic);//то что ранее расчитали
                        }

                        Thread.Sleep(1000);//время стабилизации все устройств

                    }
                    else
                    {
                        
                        // In tolerance: the RPM_SET target is persisted and the success media
                        // shown. Flag_SET_START_SPEED is set when the final reading is also within
                        // 1 %.
                        Speed_Now = MainClass.Display.Read_RPM_NEW();
                        Console.WriteLine("RPM_NOW = " + Speed_Now);

                        MainClass.SettingLocal.SaveSettingLocal("RPM_SET", MainClass.SettingLocal.RPM_SET.ToString());

                        Mutex485CMD.ReleaseMutex();
                        FlagWaitSpeed = false;

                        if (FlagMedia)
                        {
                            Task.Run((Action)delegate 
                            {
                                MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Success.SetSpeed, NotificationType.Success), 100);//СТАВИТ ВИДЕО на СТОП
                            });/// Так надо !!!
                        }

                        if (Math.Abs(Speed_Now - RPM) < RPM * 0.01)//отличие в скорости
                        {
                            Flag_SET_START_SPEED = true;
                            Console.WriteLine("Flag_SET_START_SPEED = " + Flag_SET_START_SPEED);
                        }
                        Task.Run((Action)delegate {
                            MainClass.Display.SetAlarm_ON(Delay);
                            });/// Так лучше не надо !!!
                        return;//реплай до тех пор пока правильно скорость
                    }
                }
                catch(Exception ex)
                {
                    // An exception uses up one round, and the loop continues.
                    Console.WriteLine(ex.ToString());
                    Console.WriteLine("Error Eragon_SEND_RPM");
                }
            }
            // All 10 rounds used: the final reading decides Flag_SET_START_SPEED and which media
            // is shown.
            Speed_Now = MainClass.Display.Read_RPM_NEW();
            Console.WriteLine("RPM_NOW = " + Speed_Now);
            Mutex485CMD.ReleaseMutex();
            FlagWaitSpeed = false;
            if (Math.Abs(Speed_Now - RPM) < RPM * 0.01)//отличие в скорости
            {
                Flag_SET_START_SPEED = true;
                Console.WriteLine("Flag_SET_START_SPEED = " + Flag_SET_START_SPEED);
            }
            if (FlagMedia)
            {
                if (Math.Abs(Speed_Now - RPM) > RPM * 0.01)//отличие в скорости
                {
                    Task.Run((Action)delegate 
                    {
                        MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Error.Default, NotificationType.Error), 100);//СТАВИТ ВИДЕО на СТОП
                    });/// Так надо !!!
                }
                else
                {
                    Task.Run((Action)delegate 
                    {
                        MainClass.PlayList.SetPlayMedia(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Success.SetSpeed, NotificationType.Success), 100);//СТАВИТ ВИДЕО на СТОП
                    });/// Так надо !!!
                }
            }
            Task.Run((Action)delegate {
                MainClass.Display.SetAlarm_ON(Delay);
            });/// Так лучше не надо !!!
        }

        /// <summary>
        /// Ignores its argument and sends KeyPi on the thread pool with three acknowledged
        /// attempts, so callers store the key in KeyPi first.
        /// </summary>
        public override void Eragon_SEND_Key(byte[] Key)
        {
            Task.Run((Action)delegate {
                Eragon_SEND_Key_Worker("");
                });/// Так надо !!!
        }

        private void Eragon_SEND_Key_Worker(object arg)
        {
            if (!EragonSend((ushort)CMD485.Set_Key, KeyPi, 300, 3))
            {
                Console.WriteLine("Error 485 Eragon_SEND_Key");
                return;
            }
        }


        /// <summary>
        /// Sent RS232.Count_Reply times without waiting for an acknowledgement.
        /// </summary>
        public override void Eragon_Alarm_ON()
        {
            Eragon_SEND_CMD_NO_ENCRYPT((ushort)CMD485.Alarm_ON, null);
        }

        /// <summary>
        /// Builds the error report: the 4-byte name, each MessageErr entry as a 16-bit word, then
        /// the status, speed and temperature words. It is sent once as Get_Error_Eragon | 0x4000.
        /// Entries that fail to parse are skipped; the buffer was sized for all of them, so zero
        /// bytes are left at its end and still sent.
        /// </summary>
        private void Eragon_Send_Error_Worker(object arg)
        {
            try
            {
                byte[] Name1 = BitConverter.GetBytes(Convert.ToUInt32(arg.ToString().Substring(3)));

                Byte[] ErrorsBIN_MES = new byte[Name1.Length + (MainClass.MessageErr.Count * 2) + 2 + 2 + 2];

                int countArray = Name1.Length;
                System.Array.Copy(Name1, 0, ErrorsBIN_MES, 0, Name1.Length);
                foreach (string MES in MainClass.MessageErr)
                {
                    try
                    {
                        byte[] ERROR = BitConverter.GetBytes(Convert.ToInt16(MES));
                        ErrorsBIN_MES[countArray] = ERROR[0];
                        ErrorsBIN_MES[countArray + 1] = ERROR[1];
                        countArray += 2;
                    }
                    catch { }
                }

                // Status word: bit 15 set and bit 14 clear, the low 4 bits from Mode, then 0x10
                // when Mode is not 7, 0x20 for a demo licence, 0x40 for global sync and 0x80 when
                // time is set over RS-485. Mode 1 with sync on and time set gives 0x8000 | 1 |
                // 0x10 | 0x40 | 0x80 = 0x80D1.
                ushort StatusMOTO = 0x8000;

                StatusMOTO |= MainClass.Mode;

                // Masking with 0x800F keeps only Mode's low four bits plus bit 15, so Mode cannot
                // spill into the flag bits.
                StatusMOTO &= 0x800F;

                if (MainClass.Mode != 7)
                {
                    StatusMOTO |= 0x10;
                }

                if (MainClass.FlagLicenseDemo)
                {
                    StatusMOTO |= 0x20;
                }

                if (MainClass.FlagGlobalSync)
                {
                    StatusMOTO |= 0x40;
                }

                if (TimeSyncClient.SetTime485)
                {
                    StatusMOTO |= 0x80;
                }

                byte[] Status = BitConverter.GetBytes(StatusMOTO);

                ErrorsBIN_MES[countArray] = Status[0];
                ErrorsBIN_MES[countArray + 1] = Status[1];
                countArray += 2;


                // Speed word: the 0x4000 tag plus the low 11 bits of rpmI2C, so 750 gives 0x42EE.
                // A negative or too-large value makes Convert.ToUInt16 throw, and no report is
                // sent.
                byte[] Speed = BitConverter.GetBytes((ushort)((0x4000 | (Convert.ToUInt16(MainClass.Display.rpmI2C))) & 0x47FF));

                ErrorsBIN_MES[countArray] = Speed[0];
                ErrorsBIN_MES[countArray + 1] = Speed[1];
                countArray += 2;

                // Temperature word: the 0xC000 tag plus the low 11 bits, so 45 gives 0xC02D.
                // ReadPI tells the three word kinds apart by bits 15 and 14.
                byte[] Temperature = BitConverter.GetBytes((ushort)((0xC000 | (Convert.ToUInt16(MainClass.Temperature))) & 0xC7FF));

                ErrorsBIN_MES[countArray] = Temperature[0];
                ErrorsBIN_MES[countArray + 1] = Temperature[1];
                countArray += 2;

                Eragon_SEND_CMD_NO_ENCRYPT((ushort)((ushort)CMD485.Get_Error_Eragon | 0x4000), ErrorsBIN_MES, 1);


            }
            catch(Exception Ex)
            {
                Console.WriteLine("Error send Eragon_Send_Error");
                Console.WriteLine(Ex.ToString());
            }
        }
        public override void Eragon_Send_Error(string Name)
        {
            Task.Run((Action)delegate {
                Eragon_Send_Error_Worker(Name);
                });/// Так надо !!!
        }

        /// <summary>
        /// Sends the name and the MessageErr words straight through Send: no address list, no
        /// repeat counter, no mutex, and a single transmission.
        /// </summary>
        public override void PIC_Send_Error(string Name)
        {
            Name = Name.Substring(3);
            byte[] Name1 = BitConverter.GetBytes(Convert.ToUInt32(Name));

            Byte[] ErrorsBIN_MES = new byte[Name1.Length + (MainClass.MessageErr.Count * 2)];

            int countArray = Name1.Length;
            Array.Copy(Name1, 0, ErrorsBIN_MES, 0, Name1.Length);
            foreach (int ERROR in MainClass.MessageErr)
            {
                byte[] Err = BitConverter.GetBytes((ushort)ERROR);
                ErrorsBIN_MES[countArray] = Err[0];
                ErrorsBIN_MES[countArray + 1] = Err[1];
                countArray += 2;
            }

            Send((ushort)ErrorsBIN_MES.Length, (ushort)CMD485.Get_Error_PIC, ErrorsBIN_MES);
        }

        /// <summary>
        /// An empty Valid_Key frame; PI_Valid_Key on the master counts any frame that arrives as a
        /// reply.
        /// </summary>
        public override void PIC_Send_Valid_Key()
        {
            Send(0, (ushort)CMD485.Valid_Key, null);
        }

        public void Eragon_SEND_CMD_NO_ENCRYPT(ushort CMD, byte[] Data)
        {
            Eragon_SEND_CMD_NO_ENCRYPT(CMD, Data, RS232.Count_Reply);
        }
        /// <summary>
        /// Appends a fresh repeat counter and sends the same frame reply times under Mutex485,
        /// sleeping delay485 after each. Three repetitions hold the bus for about 1.05 s. A null
        /// Data sends a one-byte payload holding just the counter.
        /// </summary>
        public void Eragon_SEND_CMD_NO_ENCRYPT(ushort CMD, byte[] Data, int reply)
        {
            byte[] dataRepeat = new byte[1];
            if (Data != null)
            {
                dataRepeat = new byte[Data.Length + 1];
                System.Array.Copy(Data, dataRepeat, Data.Length);
            }
            CountRepeatSend++;
            dataRepeat[dataRepeat.Length - 1] = CountRepeatSend;

            Mutex485.WaitOne(5000);
            try
            {
                while (reply > 0)
                {
                    reply--;
                    Send((ushort)dataRepeat.Length, (ushort)CMD, dataRepeat);
                    Thread.Sleep(delay485);
                }
            }
            catch { }
            Mutex485.ReleaseMutex();
        }

        /// <summary>
        /// Broadcast form: the name list holds only DeviceName_Broadcast, and its part after the
        /// 3-character prefix becomes the address.
        /// </summary>
        public override void PI_Set_Speed(byte Speed)
        {
            string[] DevName = { DeviceName_Broadcast };
            PI_Set_Speed(DevName, Speed);
        }

        /// <summary>
        /// The addressed PI_* methods follow this pattern. Under Mutex485CMD, each name loses its
        /// 3-character prefix and must parse as a 32-bit address. If one fails, the exception is
        /// swallowed and nothing is sent. Set_Speed uses the default repetition count.
        /// </summary>
        public override void PI_Set_Speed(string[] Name, byte Speed)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                byte[] Spid = { Speed };
                PI_SEND_CMD_NO_ENCRYPT(Num, (ushort)CMD485.Set_Speed, Spid);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }

        /// <summary>
        /// The key is sent once, unencrypted, to the broadcast address. PI_SEND_CMD_NO_ENCRYPT
        /// pauses an extra 3000 ms after a Transmit_Key frame.
        /// </summary>
        public override void PI_SEND_Key(byte[] Key)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[1];
                Num[0] = Convert.ToUInt32(DeviceName_Broadcast.Substring(3));

                ushort cmd = (ushort)((ushort)CMD485.Transmit_Key | 0x4000);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, Key, 1);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }
        /// <summary>
        /// Activation data goes out as "ssid;password;email" in UTF-8, the layout ReadEragon splits
        /// on ';'.
        /// </summary>
        public override void PI_Send_Activation(string Ssid, string Password, string Email)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[1];
                Num[0] = Convert.ToUInt32(DeviceName_Broadcast.Substring(3));

                string Act = Ssid + ";" + Password + ";" + Email;
                byte[] Activation = System.Text.Encoding.UTF8.GetBytes(Act);

                ushort cmd = (ushort)((ushort)CMD485.Activation | 0x4000);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, Activation, 1);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }

        public void PI_SEND_CMD_NO_ENCRYPT(uint[] Name, ushort CMD, byte[] Data)
        {
            PI_SEND_CMD_NO_ENCRYPT(Name, CMD, Data, RS232.Count_Reply);
        }

        public void PI_SEND_CMD_NO_ENCRYPT(uint[] Name, ushort CMD, byte[] Data, int reply)
        {
            PI_SEND_CMD_NO_ENCRYPT(Name, CMD, Data, reply, false);
        }

        /// <summary>
        /// Payload layout: a 2-byte address count, 4 bytes per address, Data, then the repeat
        /// counter. On a little-endian host, address 5 with data 01 gives 01 00 05 00 00 00 01 plus
        /// the counter. After each repetition it sleeps delay485 plus 2.5 ms per address, truncated
        /// to whole ms, except in bootloader mode, where the caller's poll starts at once.
        /// </summary>
        public void PI_SEND_CMD_NO_ENCRYPT(uint[] Name, ushort CMD, byte[] Data, int reply, bool FlagBootloader)
        {
            float CalculatePause = (Name.Length * TransmitPause_For_one_Addr);
            byte[] CNTaddr = BitConverter.GetBytes(Convert.ToUInt16(Name.Length));
            byte[] ADDR = new byte[Name.Length * 4];
            int count = 0;
            foreach (uint Addr in Name)
            {
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(Addr)), 0, ADDR, count * 4, 4);
                count++;
            }

            byte[] dataRepeat = new byte[1];
            if (Data != null)
            {
                dataRepeat = new byte[Data.Length + CNTaddr.Length + ADDR.Length + 1];
            }
            else
            {
                dataRepeat = new byte[CNTaddr.Length + ADDR.Length + 1];
            }
            Array.Copy(CNTaddr, dataRepeat, CNTaddr.Length);
            Array.Copy(ADDR, 0, dataRepeat, CNTaddr.Length, ADDR.Length);
            if (Data != null)
            {
                Array.Copy(Data, 0, dataRepeat, CNTaddr.Length + ADDR.Length, Data.Length);
            }
            CountRepeatSend++;
            dataRepeat[dataRepeat.Length - 1] = CountRepeatSend;

            Mutex485.WaitOne(5000);
            try
            {
                while (reply > 0)
                {
                    reply--;
                    Send((ushort)dataRepeat.Length, (ushort)CMD, dataRepeat);
                    if (CMD == ((ushort)CMD485.Transmit_Key | 0x4000))
                    {
                        Thread.Sleep(3000);
                    }

                    if (FlagBootloader == false)
                    {
                        Thread.Sleep(delay485 + (int)CalculatePause);
                    }
                }
            }
            catch { }

            Mutex485.ReleaseMutex();
        }

        public void PI_SEND_CMD_ENCRYPT(uint[] Name, ushort CMD, byte[] Data)
        {
            PI_SEND_CMD_ENCRYPT(Name, CMD, Data, RS232.Count_Reply);
        }
        /// <summary>
        /// Encrypted variant. It sets bit 15 of the command and builds the length of the rest, the
        /// address count, the addresses, Data and the counter, then AES-encrypts the whole buffer
        /// with KeyPi before the repeated send. Any exception is logged with the command value.
        /// </summary>
        public void PI_SEND_CMD_ENCRYPT(uint[] Name, ushort CMD, byte[] Data, int reply)
        {
            try
            {
                float CalculatePause = (Name.Length * TransmitPause_For_one_Addr);
                CMD |= 0x8000;
                byte[] CNTaddr = BitConverter.GetBytes(Convert.ToUInt16(Name.Length));
                byte[] ADDR = new byte[Name.Length * 4];
                int count = 0;
                foreach (uint Addr in Name)
                {
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(Addr)), 0, ADDR, count * 4, 4);
                    count++;
                }

                byte[] dataRepeat = new byte[1];
                if (Data != null)
                {
                    dataRepeat = new byte[Data.Length + CNTaddr.Length + ADDR.Length + 1 + 2];
                }
                else
                {
                    dataRepeat = new byte[CNTaddr.Length + ADDR.Length + 1 + 2];
                }

                // The leading length excludes its own two bytes. One address and 3 data bytes give
                // 2 + 2 + 4 + 3 + 1 = 12 bytes and a length of 10.
                byte[] CNT = BitConverter.GetBytes(Convert.ToUInt16(dataRepeat.Length - 2));
                Array.Copy(CNT, dataRepeat, CNT.Length);

                Array.Copy(CNTaddr, 0, dataRepeat, CNT.Length, CNTaddr.Length);
                Array.Copy(ADDR, 0, dataRepeat, CNTaddr.Length + CNT.Length, ADDR.Length);
                if (Data != null)
                {
                    Array.Copy(Data, 0, dataRepeat, CNTaddr.Length + ADDR.Length + CNT.Length, Data.Length);
                }
                CountRepeatSend++;
                dataRepeat[dataRepeat.Length - 1] = CountRepeatSend;

                if (FlagLog)
                {
                    StringBuilder st = new StringBuilder();
                    foreach (byte hex in dataRepeat)
                    {
                        st.Append(hex.ToString("x2"));
                    }
                    string byteStr = st.ToString();
                    Console.WriteLine("SendData = " + byteStr);
                }

                // 0x8008 is Set_Time with the encryption bit. The encrypted size of a copy is
                // written into the buffer bytes at Length - 4 and Length - 3. With the 17-byte
                // PI_SyncTime payload these are its bytes 14 and 15, which PI_SyncTime leaves
                // zero.
                if (CMD == 0x8008)
                {
                    byte[] Temp = new byte[dataRepeat.Length];
                    Array.Copy(dataRepeat, 0, Temp, 0, dataRepeat.Length);
                    byte[] Size = BitConverter.GetBytes(CryptPI.EncryptAES(Temp, KeyPi).Length);

                    dataRepeat[dataRepeat.Length - 4] = Size[0];
                    dataRepeat[dataRepeat.Length - 3] = Size[1];
                }
                byte[] dataRepeatEnc = CryptPI.EncryptAES(dataRepeat, KeyPi);
                if (FlagLog)
                {
                    StringBuilder st = new StringBuilder();
                    foreach (byte hex in dataRepeatEnc)
                    {
                        st.Append(hex.ToString("x2"));
                    }
                    string byteStr = st.ToString();
                    Console.WriteLine("SendDataEnc = " + byteStr);
                }

                Mutex485.WaitOne(5000);
                try
                {
                    while (reply > 0)
                    {
                        reply--;
                        Send((ushort)dataRepeatEnc.Length, (ushort)CMD, dataRepeatEnc);
                        Thread.Sleep(delay485 + (int)CalculatePause);
                    }
                }
                catch { }
                Mutex485.ReleaseMutex();
            }
            catch
            {
                Console.WriteLine("Error 485: " + CMD);
            }
        }

        public override void PI_Motor_On()
        {
            string[] DevName = { DeviceName_Broadcast };
            PI_Motor_On(DevName);
        }
        /// <summary>
        /// Motor commands go without the 0x4000 bit and with the default repetition count.
        /// </summary>
        public override void PI_Motor_On(string[] Name)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                ushort cmd = (ushort)(CMD485.Motor_ON);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, null);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }
        public override void PI_Motor_Off()
        {
            string[] DevName = { DeviceName_Broadcast };
            PI_Motor_Off(DevName);
        }

        /// <summary>
        /// Stopping the motor also stops the pending automatic playlist timer.
        /// </summary>
        public override void PI_Motor_Off(string[] Name)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                TimerSetPlaylisyt.Enabled = false;
            }
            catch { }
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                ushort cmd = (ushort)(CMD485.Motor_OFF);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, null);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }
        public override void PI_Power_On()
        {
            string[] DevName = { DeviceName_Broadcast };
            PI_Power_On(DevName);
        }

        /// <summary>
        /// The play command goes to address 0, since "H-R0" loses its prefix. Order matters:
        /// PI_Send_Player_CMD disables the playlist timer, so the timer is restarted after it, and
        /// disabling then enabling restarts the 90 s interval. When the nested Mutex485CMD wait
        /// happens, it succeeds because this thread already holds the mutex.
        /// </summary>
        public override void PI_Power_On(string[] Name)
        {
            Mutex485CMD.WaitOne(5000);
            PI_Send_Player_CMD("H-R" + 0, 2102, "play");
            try
            {
                TimerSetPlaylisyt.Enabled = false;
                TimerSetPlaylisyt.Enabled = true;
            }
            catch { }
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                ushort cmd = (ushort)(CMD485.Power_ON);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, null);
            }
            catch 
            {
                Mutex485CMD.ReleaseMutex();
                return;
            }
            Mutex485CMD.ReleaseMutex();
        }

        public override void PI_Diagnostic_On()
        {
            string[] DevName = { DeviceName_Broadcast };
            PI_Diagnostic_On(DevName);
        }

        /// <summary>
        /// Starting diagnostics stops the automatic playlist timer, and the command is sent once
        /// with the 0x4000 bit.
        /// </summary>
        public override void PI_Diagnostic_On(string[] Name)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                TimerSetPlaylisyt.Enabled = false;
            }
            catch { }
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                ushort cmd = (ushort)((ushort)CMD485.Diagnostic_ON | 0x4000);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, null, 1);
            }
            catch
            {
            }
            Mutex485CMD.ReleaseMutex();
        }

        public override void PI_Diagnostic_Off()
        {
            string[] DevName = { DeviceName_Broadcast };
            PI_Diagnostic_Off(DevName);
        }

        public override void PI_Diagnostic_Off(string[] Name)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                ushort cmd = (ushort)((ushort)CMD485.Diagnostic_OFF | 0x4000);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, null, 1);
            }
            catch
            {
            }
            // After a broadcast stop, the current playlist is resent with code 2014 through the
            // name "0", which means broadcast and PLAYLIST_SET_SYNC. In Mode 0, a name outside
            // PathPlaylistsCRM, or an empty PathPlaylistsCRM, is replaced by PathPlaylistsCRM +
            // "playlist.txt". The send runs on the thread pool, and its Mutex485CMD wait lasts
            // until this method releases the mutex.
            if(Name[0] == DeviceName_Broadcast)//СИНХРОНИЗИРУЕМ ПЛЕЙЛИСТ
            {
                Console.WriteLine("Diagnostic_OFF All and SetPlaylist = " + MainClass.SettingLocal.PlaylistName);
                MainClass.CMD_SYNC.code = 2014;
                MainClass.CMD_SYNC.data = "";
                if (MainClass.Mode == 1)//локальный режим
                {
                    Task.Run((Action)delegate 
                    {
                        MainClass.RS232Port.PI_Send_Player_CMD("0", 2014, MainClass.SettingLocal.PlaylistName);
                    });/// Так надо !!!
                }
                else if (MainClass.Mode == 0)//плеер
                {
                    bool Flg = MainClass.SettingLocal.PlaylistName.Trim().StartsWith(MainClass.SettingLocal.PathPlaylistsCRM);
                    if (MainClass.SettingLocal.PathPlaylistsCRM == "")
                    {
                        Flg = false;
                    }
                    if (!Flg)//если пустой -  не crm плейлист
                    {
                        MainClass.SettingLocal.PlaylistName = MainClass.SettingLocal.PathPlaylistsCRM + "playlist.txt";//защита чтобы не был локальный плейлист в плеер режиме
                    }
                    Task.Run((Action)delegate 
                    {
                        MainClass.RS232Port.PI_Send_Player_CMD("0", 2014, MainClass.SettingLocal.PlaylistName);
                    });/// Так надо !!!
                }
            }

            Mutex485CMD.ReleaseMutex();
        }
        /// <summary>
        /// The mode byte is sent once; the device side acts only on 0 and 1.
        /// </summary>
        public override void PI_Set_MODE(string[] Name, byte Mode)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                ushort cmd = (ushort)((ushort)CMD485.Set_Mode | 0x4000);

                byte[] mode = { Mode };
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, mode, 1);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }
        /// <summary>
        /// The RPM is sent once as two bytes. The device side acts only on values strictly between
        /// 500 and 1000 that also pass its own check.
        /// </summary>
        public override void PI_Set_RPM(string[] Name, ushort Speed)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                ushort cmd = (ushort)((ushort)CMD485.Set_RPM | 0x4000);

                byte[] Rpm = BitConverter.GetBytes(Speed);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, Rpm,1);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }
        public override void PI_SetBrightness(byte R, byte G, byte B)
        {
            string[] DevName = { DeviceName_Broadcast };
            PI_SetBrightness(DevName, R, G, B);
        }
        public override void PI_SetBrightness(string[] Name, byte R, byte G, byte B)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                ushort cmd = (ushort)((ushort)CMD485.Set_Brightness | 0x4000);

                byte[] RGB = new byte[3];
                RGB[0] = R;
                RGB[1] = G;
                RGB[2] = B;
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, RGB, 1);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }

        public override void PI_SetBrightness_Percent(ushort Persent)
        {
            string[] DevName = { DeviceName_Broadcast };
            PI_SetBrightness_Percent(DevName, Persent);
        }

        public override void PI_SetBrightness_Percent(string[] Name, ushort Persent)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                ushort cmd = (ushort)((ushort)CMD485.Set_Brightness_Percent | 0x4000);

                byte[] Brightness = BitConverter.GetBytes(Persent);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, Brightness, 1);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }
        /// <summary>
        /// Restart, content clearing and emergency stop are sent three times with the 0x4000 bit;
        /// the device-side repeat check makes each of them act once.
        /// </summary>
        public override void PI_Restart_Master()
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[1];
                Num[0] = Convert.ToUInt32(DeviceName_Broadcast.Substring(3));
                ushort cmd = (ushort)((ushort)CMD485.Restart_Master | 0x4000);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, null, 3);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }

        public override void PI_Clear_Content()
        {
            string[] DevName = { DeviceName_Broadcast };
            PI_Clear_Content(DevName);
        }

        public override void PI_Clear_Content(string[] Name)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                ushort cmd = (ushort)((ushort)CMD485.Clear_Content | 0x4000);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, null, 3);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }
        public override void PI_Emergency_Stop_ON(string[] Name)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                ushort cmd = (ushort)((ushort)CMD485.Emergency_Stop_ON | 0x4000);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, null, 3);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }
        public override void PI_Emergency_Stop_OFF(string[] Name)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                ushort cmd = (ushort)((ushort)CMD485.Emergency_Stop_OFF | 0x4000);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, null, 3);
            }
            catch { }

            Mutex485CMD.ReleaseMutex();
        }

        public override void PI_Power_Off()
        {
            string[] DevName = { DeviceName_Broadcast };
            PI_Power_Off(DevName);
        }

        /// <summary>
        /// Power off: stops the playlist timer, sends Power_OFF, clears per-device state, then
        /// broadcasts stop to the player.
        /// </summary>
        public override void PI_Power_Off(string[] Name)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                TimerSetPlaylisyt.Enabled = false;
            }
            catch { }
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                ushort cmd = (ushort)(CMD485.Power_OFF);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, null);
                int count = 0;
                try
                {
                    foreach (var a in MainClass.MainWall.Wall.DeviceStatus)
                    {
                        // Mask 0xE2 clears Status bits 0x01, 0x04, 0x08 and 0x10, and keeps 0x02,
                        // 0x20 and the top two bits. Both error lists are emptied.
                        MainClass.MainWall.Wall.DeviceStatus[count].Status &= 0xE2;//Сбросим boot и power
                        MainClass.MainWall.Wall.DeviceStatus[count].ErrEragon.Clear();
                        MainClass.MainWall.Wall.DeviceStatus[count].ErrPIC.Clear();
                        count++;
                    }
                }
                catch { }

            }
            catch
            {
                Mutex485CMD.ReleaseMutex();
                return;
            }

            // Reached only if the send did not throw. The nested Mutex485CMD wait in
            // PI_Send_Player_CMD, when it happens, succeeds on this thread.
            PI_Send_Player_CMD("H-R" + 0, 2102, "stop");
            Mutex485CMD.ReleaseMutex();
        }

        public override void PIC_Get_Name()
        {
            string[] DevName = { DeviceName_Broadcast };
            PIC_Get_Name(DevName);
        }

        /// <summary>
        /// Get_Name goes without the 0x4000 bit and with the default repetition count.
        /// </summary>
        public override void PIC_Get_Name(string[] Name)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                PI_SEND_CMD_NO_ENCRYPT(Num, (ushort)CMD485.Get_Name, null);
            }catch { }
            Mutex485CMD.ReleaseMutex();
        }

        /// <summary>
        /// Sends the CRC16 of KeyPi to every known device, or to the broadcast name if the device
        /// list cannot be read. Devices whose key differs answer with a frame. After the send pause
        /// plus 100 + 100 + 2.5 ms per address (210 ms for 4 devices), any received frame sets
        /// FlagSend_Transmit_Key.
        /// </summary>
        public override void PI_Valid_Key()
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[1];
                try
                {
                    Num = new uint[MainClass.MainWall.Wall.DeviceStatus.Length];
                    for (int i = 0; i < MainClass.MainWall.Wall.DeviceStatus.Length; i++)
                    {
                        Num[i] = Convert.ToUInt32(MainClass.MainWall.Wall.DeviceStatus[i].Name.Substring(3));
                    }
                }
                catch
                {
                    Num = new uint[1];
                    Num[0] = Convert.ToUInt32(DeviceName_Broadcast.Substring(3));
                }
                byte[] Key = BitConverter.GetBytes(Crc16.ComputeChecksum(KeyPi));
                // Cleared before sending, so only frames arriving during the wait count. Any frame
                // counts, not only a Valid_Key reply.
                FlagReceive485Pack = false;
                PI_SEND_CMD_NO_ENCRYPT(Num, (ushort)CMD485.Valid_Key, Key, 1);
                Thread.Sleep(100);

                Thread.Sleep(100 + (int)(TransmitPause_For_one_Addr * Num.Length));

                if (FlagReceive485Pack)
                {
                    FlagSend_Transmit_Key = true;
                }
            }catch { }
            Mutex485CMD.ReleaseMutex();
        }

        /// <summary>
        /// Ping is sent once with the 0x4000 bit and an empty data part, so the payload is only the
        /// address header and the counter.
        /// </summary>
        public override void PI_Ping(string[] Name)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[Name.Length];
                int c = 0;
                foreach (string name in Name)
                {
                    Num[c] = Convert.ToUInt32(name.Substring(3));
                    c++;
                }

                byte[] Data = new byte[20];
                for (c = 0; c < Data.Length; c++)
                {
                    Data[c] = (byte)c;
                }
                ushort cmd = (ushort)((ushort)CMD485.Ping | 0x4000);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, null, 1);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }

        /// <summary>
        /// Name is parsed whole, without dropping a prefix. The angle must fit a signed 16-bit
        /// value, or Convert throws and nothing is sent. The encrypted path sets 0x8000 instead of
        /// 0x4000.
        /// </summary>
        public override void PI_Set_Diff_AngleF(string Name, int Angle)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                byte[] Deviation;
                uint[] Num = new uint[1];
                Deviation = BitConverter.GetBytes(Convert.ToInt16(Angle));
                Num[0] = Convert.ToUInt32(Name);
                if (FlagEncript)
                {
                    PI_SEND_CMD_ENCRYPT(Num, (ushort)CMD485.Set_AngleF, Deviation, 1);
                }
                else
                {
                    PI_SEND_CMD_NO_ENCRYPT(Num, (ushort)((ushort)CMD485.Set_AngleF | 0x4000), Deviation, 1);
                }
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }

        public override void PI_Set_Diff_Angle(string Name, int Angle)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                byte[] Deviation;
                uint[] Num = new uint[1];
                Deviation = BitConverter.GetBytes(Convert.ToInt16(Angle));
                Num[0] = Convert.ToUInt32(Name);
                if (FlagEncript)
                {
                    PI_SEND_CMD_ENCRYPT(Num, (ushort)CMD485.Set_Angle, Deviation, 1);
                }
                else
                {
                    PI_SEND_CMD_NO_ENCRYPT(Num, (ushort)((ushort)CMD485.Set_Angle | 0x4000), Deviation, 1);
                }
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }

        /// <summary>
        /// Requests one device's error report and then polls for about 250 ms (50 x 5) after the
        /// send pause. Flag485SendErrorEragon is set by any error report, not only one from this
        /// name. The mutex is released on both returns.
        /// </summary>
        public override bool PI_Get_Error_Eragon(string Name)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                Name = Name.Substring(3);
                uint[] Num = new uint[1];
                Num[0] = Convert.ToUInt32(Name);
                ushort cmd = (ushort)((ushort)CMD485.Get_Error_Eragon | 0x4000);
                Flag485SendErrorEragon = false;
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, null, 1);

                for (int i = 0; i < 50; i++)//ожидание
                {
                    Thread.Sleep(5);
                    if (Flag485SendErrorEragon)
                    {
                        Mutex485CMD.ReleaseMutex();
                        return true;
                    }
                }
            }catch { }
            Mutex485CMD.ReleaseMutex();
            return false;
        }

        /// <summary>
        /// Same request-and-wait as PI_Get_Error_Eragon, for the PIC report and
        /// Flag485SendErrorPic.
        /// </summary>
        public override bool PI_Get_Error_PIC(string Name)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                Name = Name.Substring(3);
                uint[] Num = new uint[1];
                Num[0] = Convert.ToUInt32(Name);
                Flag485SendErrorPic = false;
                PI_SEND_CMD_NO_ENCRYPT(Num, (ushort)CMD485.Get_Error_PIC, null, 1);

                for (int i = 0; i < 50; i++)//ожидание
                {
                    Thread.Sleep(5);
                    if (Flag485SendErrorPic)
                    {
                        Mutex485CMD.ReleaseMutex();
                        return true;
                    }
                }
            }catch { }
            Mutex485CMD.ReleaseMutex();
            return false;
        }

        /// <summary>
        /// Makes up to three PIC requests and three Eragon requests, 150 ms apart. ReadPI stores
        /// the replies in MainClass.MainWall.Wall.DeviceStatus; the local DeviceStatus1 only gets
        /// the name.
        /// </summary>
        public override void PI_Get_Device_Status(string Name)
        {
            try
            {
                WallClass DeviceStatus1 = new WallClass(MainClass.SettingLocal.FilePathForSettings + "DeviceStatus", false);
                DeviceStatus1.Wall.DeviceStatus = new ConfigWall.StructStatus[1];
                DeviceStatus1.Wall.DeviceStatus[0].Name = Name;
                DeviceStatus1.Wall.DeviceStatus[0].ErrEragon.Clear();
                DeviceStatus1.Wall.DeviceStatus[0].ErrPIC.Clear();

                byte Repeat = 3;
                while (Repeat > 0)
                {
                    if (PI_Get_Error_PIC(Name))
                    {
                        break;
                    }
                    Repeat--;
                    Thread.Sleep(150);
                }
                Thread.Sleep(150);
                Repeat = 3;
                while (Repeat > 0)
                {
                    if (PI_Get_Error_Eragon(Name))
                    {
                        break;
                    }
                    Repeat--;
                    Thread.Sleep(150);
                }

                string strCommonStatus = DeviceStatus1.GetJSON_String(DeviceStatus1.Wall);
            }catch { }
        }

        /// <summary>
        /// Sends the Get_Version request up to three times. The version reply leaves
        /// StatusBootloader at 0, so each attempt polls the full 20 x 4 ms and then checks
        /// BootVersion against 0x19, 0x00. Failed attempts are 100 ms apart.
        /// </summary>
        private bool BootloaderGetID(byte[] Data, uint[] Name)
        {
            byte CountRepeat = 3;
            ReceiveCount = 0;
            while (CountRepeat > 0)
            {
                StatusBootloader = 0;
                PI_SEND_CMD_NO_ENCRYPT(Name, (ushort)CMD485.Bootloader_Mode, Data, 1, true);
                for (int i = 0; i < 20; i++)
                {
                    Thread.Sleep(4);
                    if (StatusBootloader == 1)
                    {
                        break;
                    }
                }
                if ((BootVersion[0] != 0x19) || (BootVersion[1] != 0x00))
                {
                    CountRepeat--;
                    Thread.Sleep(100);
                    continue;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checksum request with up to three attempts. Each polls 50 times at Sleep / 20 ms for
        /// StatusBootloader 1 (Sleep 200 gives 10 ms steps, 500 ms in all), then compares
        /// CheckSummReceived with the expected bytes. A miss of either kind waits Sleep and
        /// retries.
        /// </summary>
        private bool BootloaderCheckSumm(byte[] Data, int Sleep, byte[] CheckSumm, uint[] Name)
        {
            byte CountRepeat = 3;
            ReceiveCount = 0;
            int countCycle = Sleep / 20;
            if (countCycle < 1)
            {
                countCycle = 1;
            }
            while (CountRepeat > 0)
            {

                StatusBootloader = 0;
                PI_SEND_CMD_NO_ENCRYPT(Name, (ushort)CMD485.Bootloader_Mode, Data, 1, true);
                for (int i = 0; i < 50; i++)
                {
                    Thread.Sleep(countCycle);
                    if (StatusBootloader == 1)
                    {
                        break;
                    }
                }

                if (StatusBootloader != 1)
                {
                    CountRepeat--;
                    Thread.Sleep(Sleep);
                    continue;
                }
                else
                {
                    if ((CheckSummReceived[0] == CheckSumm[0]) && (CheckSummReceived[1] == CheckSumm[1]))
                    {
                        return true;
                    }
                    else
                    {
                        CountRepeat--;
                        Thread.Sleep(Sleep);
                        continue;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Request with acknowledgement, up to three attempts. Each attempt polls 50 times at Sleep
        /// / 20 ms for StatusBootloader 1; Sleep 150 gives 7 ms steps, about 350 ms.
        /// </summary>
        private bool BootloaderSend(byte[] Data, int Sleep, uint[] Name)
        {
            byte CountRepeat = 3;
            ReceiveCount = 0;
            int countCycle = Sleep / 20;
            if (countCycle < 1)
            {
                countCycle = 1;
            }
            while (CountRepeat > 0)
            {

                StatusBootloader = 0;
                PI_SEND_CMD_NO_ENCRYPT(Name, (ushort)CMD485.Bootloader_Mode, Data, 1, true);
                for (int i = 0; i < 50; i++)
                {
                    Thread.Sleep(countCycle);
                    if (StatusBootloader == 1)
                    {
                        break;
                    }
                }

                if (StatusBootloader != 1)
                {
                    CountRepeat--;
                    Thread.Sleep(Sleep);
                    continue;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Waits for a status of 'D', up to three attempts. The poll stops early only on 1, so a
        /// 'D' is seen after the full 200 ms. Either way it then sleeps 4 s, powers everything off
        /// and returns true.
        /// </summary>
        private bool BootloaderReset(byte[] Data, uint[] Name)
        {
            byte CountRepeat = 3;
            ReceiveCount = 0;
            while (CountRepeat > 0)
            {
                StatusBootloader = 0;
                PI_SEND_CMD_NO_ENCRYPT(Name, (ushort)CMD485.Bootloader_Mode, Data, 1, true);
                for (int i = 0; i < 50; i++)
                {
                    Thread.Sleep(4);
                    if (StatusBootloader == 1)
                    {
                        break;
                    }
                }
                if (StatusBootloader != (int)'D')
                {
                    CountRepeat--;
                    Thread.Sleep(100);
                    continue;
                }
                Thread.Sleep(4000);
                PI_Power_Off();
                return true;
            }
            Thread.Sleep(4000);
            PI_Power_Off();
            return true;
        }

        /// <summary>
        /// Powers all devices off, waits 100 ms, then sends Start_BotMode three times with the
        /// normal pauses.
        /// </summary>
        private bool Start_BotMode(byte[] Data, int Sleep, uint[] Name)
        {
            PI_Power_Off();
            Thread.Sleep(100);
            PI_SEND_CMD_NO_ENCRYPT(Name, (ushort)CMD485.Start_BotMode, Data, 3);
            return true;
        }

        public override bool PI_WriteBootloader(string HEX_File)
        {
            string StrName = DeviceName_Broadcast;
            return PI_WriteBootloader(StrName, HEX_File);
        }

        /// <summary>
        /// Starts flashing on a new thread and returns at once; it returns false only when a run is
        /// in progress (BootloaderResult 1). Results: 0 done, 2 file missing or no end record, 3
        /// bootloader not found, 4 bad format or exception, 5 erase, 6 write, 7 checksum, 8 reset.
        /// </summary>
        public override bool PI_WriteBootloader(string StrName, string HEX_File)
        {
            if (BootloaderResult == 1)
            {
                return false;
            }

            // Name and path reach the thread as one ';'-joined string, which WriteBootloader
            // splits again.
            string sendStr = StrName + ";" + HEX_File;
            Thread threadWriteBootloader = new Thread(a =>
            {
                try
                {
                    WriteBootloader(a);
                }
                catch
                {
                    Console.WriteLine("Error: format is incorrect");
                    BootloaderResult = 4;
                }
            });
            threadWriteBootloader.Start(sendStr);
            return true;
        }

        /// <summary>
        /// Reads an Intel HEX file and collects the data records into one buffer, each padded with
        /// 0xFF up to the next record's address. On the first non-data record it erases, then
        /// writes 64-byte blocks. At the end-of-file record it checks a 16-bit word sum and resets
        /// the target. Start_BotMode and a version check come first.
        /// </summary>
        private void WriteBootloader(object arg)
        {
            string ARG = arg.ToString();
            string[] Arg = ARG.Split(';').ToArray();
            string Name = Arg[0];
            string HEX_File = Arg[1];
            // Poll base for the erase request: 400 * 0xEFFF / 16384 = 1499 in integer arithmetic.
            int countCycle = (int)(400 * EndAddr / 16384);
            BootloaderResult = 1;
            uint[] Addr = new uint[1];
            Addr[0] = Convert.ToUInt32(Name.Substring(3));
            byte[] Data = new byte[1];

            bool FlagStart = true;
            byte[] tempAddr = new byte[2];
            byte size = 64;
            ushort CorrCheckSumm = 0;

            int countLine = 0;

            if (!File.Exists(HEX_File))
            {
                Console.WriteLine("Error : file does not exist");
                BootloaderResult = 2;
                return;
            }
            string[] HEX_LINE = File.ReadAllLines(HEX_File);

            Start_BotMode(null, 100, Addr);
            Thread.Sleep(100);
            byte[] TestConnect = new byte[10];
            TestConnect[0] = 0x55;
            TestConnect[1] = 0x00;
            // No matching bootloader: the result is 3, and a reset request is still sent, which
            // also powers everything off.
            if (!BootloaderGetID(TestConnect, Addr))
            {
                Console.WriteLine("Error : version bootloader / not found");
                BootloaderResult = 3;
                TestConnect[0] = 0x55;
                TestConnect[1] = 0x09;
                TestConnect[2] = 0x00;
                TestConnect[3] = 0x00;
                TestConnect[4] = 0x00;
                TestConnect[5] = 0x00;
                TestConnect[6] = 0x00;
                TestConnect[7] = 0x00;
                TestConnect[8] = 0x00;
                TestConnect[9] = 0x00;
                BootloaderReset(TestConnect, Addr);
                return;
            }

            foreach (string LINE in HEX_LINE)
            {
                countLine++;
                char[] HEX = LINE.ToCharArray();
                // Record fields by character position: 1-2 byte count, 3-6 address, 7-8 record
                // type, then data pairs and a checksum pair.
                if (HEX[0] != ':')
                {
                    Console.WriteLine("Error: format is incorrect");
                    BootloaderResult = 4;
                    return;
                }
                string Hex = HEX[1].ToString() + HEX[2].ToString();
                byte byteCount = Convert.ToByte(Hex, 16);

                // HEX1 is the next line and is used only for its address. For the last line it
                // stays a blank 128-char array starting with ':', whose address fails to parse and
                // is taken as 0.
                char[] HEX1 = new char[128];
                HEX1[0] = ':';
                if (HEX_LINE.Length > countLine)
                {
                    HEX1 = HEX_LINE[countLine].ToCharArray();
                }
                if (HEX1[0] != ':')
                {
                    Console.WriteLine("Error: format is incorrect");
                    BootloaderResult = 4;
                    return;
                }

                //таким образом получим адрес начала и конца строки
                byte[] tempAdr = new byte[2];
                // The address is stored low byte first in tempAdr, so on a little-endian host
                // BitConverter.ToUInt16 reads back the number: "0100" gives bytes 00, 01 and the
                // value 0x0100.
                Hex = HEX[3].ToString() + HEX[4].ToString();
                tempAdr[1] = Convert.ToByte(Hex, 16);
                Hex = HEX[5].ToString() + HEX[6].ToString();
                tempAdr[0] = Convert.ToByte(Hex, 16);

                byte[] tempAdr1 = new byte[2];
                try
                {
                    Hex = HEX1[3].ToString() + HEX1[4].ToString();
                    tempAdr1[1] = Convert.ToByte(Hex, 16);
                    Hex = HEX1[5].ToString() + HEX1[6].ToString();
                    tempAdr1[0] = Convert.ToByte(Hex, 16);
                }
                catch
                {
                    tempAdr1[0] = 0x00;
                    tempAdr1[1] = 0x00;
                }

                Hex = HEX[7].ToString() + HEX[8].ToString();
                byte EndLine = Convert.ToByte(Hex, 16);

                // Data bytes are parsed in pairs from character 9. A line shorter than its byte
                // count claims throws, and the thread wrapper reports result 4.
                byte[] BYTES = new byte[byteCount];
                int i = 9, i1 = 0;
                while (i < (9 + (byteCount * 2)))//заполнение массива байтов конкретной строки
                {
                    Hex = HEX[i].ToString() + HEX[i + 1].ToString();
                    BYTES[i1] = Convert.ToByte(Hex, 16);
                    i += 2;
                    i1++;
                }

                // The first record whose type is not 0 (data) triggers erasing and writing
                // everything gathered so far. The erase covers (EndAddr - start) / 64 + 1 blocks,
                // so start 0 gives 61439 / 64 + 1 = 960.
                if (((EndLine != 0) && (FlagStart == true)))
                {
                    FlagStart = false;
                    TestConnect = new byte[10];
                    TestConnect[0] = 0x55;
                    TestConnect[1] = 0x03;
                    byte[] count = BitConverter.GetBytes((ushort)((EndAddr - BitConverter.ToUInt16(tempAddr, 0)) / size + 1));
                    TestConnect[2] = count[0];
                    TestConnect[3] = count[1];
                    TestConnect[4] = UnlockSequence[0];
                    TestConnect[5] = UnlockSequence[1];
                    TestConnect[6] = tempAddr[0];
                    TestConnect[7] = tempAddr[1];
                    TestConnect[8] = 0x00;
                    TestConnect[9] = 0x00;

                    if (!BootloaderSend(TestConnect, countCycle, Addr))
                    {
                        Console.WriteLine("Error : erasing device");
                        BootloaderResult = 5;
                        return;
                    }

                    // Blocks are written from offset 64 upward, each at start address + offset,
                    // and block 0 is written last. For 200 bytes: offsets 64, 128 and 192 (the
                    // last takes 8 bytes, the rest left 0xFF), then block 0. Progress rises by
                    // 6400 / 200 = 32 % per block and is then set to 100.
                    int countFlash = Data.Length;
                    int counter1 = 0;
                    float PercentProgress = (float)(100 * size) / (float)countFlash;
                    ProgressBootloader = 0;
                    while (countFlash - (counter1 + (size)) > 0)
                    {
                        byte[] Adr = new byte[2];
                        Hex = tempAddr[1].ToString("x2") + tempAddr[0].ToString("x2");
                        ushort ADRES = Convert.ToUInt16(Hex, 16);
                        counter1 += size;
                        Adr = BitConverter.GetBytes(Convert.ToUInt16(ADRES + counter1));
                        TestConnect = new byte[size + 10];
                        for (int i2 = 0; i2 < TestConnect.Length; i2++)
                        {
                            TestConnect[i2] = 0xFF;
                        }
                        TestConnect[0] = 0x55;
                        TestConnect[1] = 0x02;
                        TestConnect[2] = size;
                        TestConnect[3] = 0x00;
                        TestConnect[4] = UnlockSequence[0];
                        TestConnect[5] = UnlockSequence[1];
                        TestConnect[6] = Adr[0];
                        TestConnect[7] = Adr[1];
                        TestConnect[8] = 0x00;
                        TestConnect[9] = 0x00;
                        try
                        {
                            // A short final block makes the full copy throw, so it is copied with
                            // the remaining length; TestConnect was filled with 0xFF beforehand.
                            System.Array.Copy(Data, counter1, TestConnect, 10, size);
                        }
                        catch
                        {
                            System.Array.Copy(Data, counter1, TestConnect, 10, Data.Length - counter1);
                        }
                        if (!BootloaderSend(TestConnect, 1 * 150, Addr))
                        {
                            Console.WriteLine("Error : write flash memory");
                            BootloaderResult = 6;
                            return;
                        }
                        ProgressBootloader += PercentProgress;
                        if (FlagLog)
                        {
                            Console.WriteLine((int)ProgressBootloader + "%");
                        }
                    }
                    TestConnect = new byte[size + 10];
                    TestConnect[0] = 0x55;
                    TestConnect[1] = 0x02;
                    TestConnect[2] = size;
                    TestConnect[3] = 0x00;
                    TestConnect[4] = UnlockSequence[0];
                    TestConnect[5] = UnlockSequence[1];
                    TestConnect[6] = tempAddr[0];
                    TestConnect[7] = tempAddr[1];
                    TestConnect[8] = 0x00;
                    TestConnect[9] = 0x00;
                    System.Array.Copy(Data, 0, TestConnect, 10, size);

                    if (!BootloaderSend(TestConnect, 1 * 150, Addr))
                    {
                        Console.WriteLine("Error : write flash memory");
                        BootloaderResult = 6;
                        return;
                    }
                    ProgressBootloader = 100;
                    if (FlagLog)
                    {
                        Console.WriteLine(ProgressBootloader + "%");
                    }
                }

                // Parsing the checksum pair throws on a missing or non-hex pair, which ends the
                // run with result 4.
                Hex = HEX[9 + (byteCount * 2)].ToString() + HEX[9 + (byteCount * 2) + 1].ToString();
                Convert.ToByte(Hex, 16);//эта контрольная байта строки
                if (FlagStart)
                {
                    // First data record: its address becomes the start address, and its bytes,
                    // padded with 0xFF up to the next record's address, start the buffer. 16 bytes
                    // at 0x0000 with the next record at 0x0020 are padded to 32.
                    if (countLine == 1)
                    {
                        int countAdr = BitConverter.ToUInt16(tempAdr1, 0) - BitConverter.ToUInt16(tempAdr, 0);
                        if (countAdr < 0)
                        {
                            Console.WriteLine("Error: format is incorrect");
                            BootloaderResult = 4;
                            return;
                        }
                        tempAddr = tempAdr;
                        if (BYTES.Length < countAdr)
                        {
                            int start = BYTES.Length;
                            Array.Resize(ref BYTES, countAdr);
                            for (int c = start; c < countAdr; c++)
                            {
                                BYTES[c] = 0xFF;
                            }
                        }
                        Data = BYTES;
                    }
                    else
                    {
                        // Later records are padded the same way. When the next address reads as 0
                        // (last line or unparsable), the gap is taken as 0x10. A next address
                        // below this one is a format error.
                        int countAdr = 0;
                        if (BitConverter.ToUInt16(tempAdr1, 0) != 0)
                        {
                            countAdr = BitConverter.ToUInt16(tempAdr1, 0) - BitConverter.ToUInt16(tempAdr, 0);
                        }
                        else
                        {
                            countAdr = 0x0010;
                        }
                        if (countAdr < 0)
                        {
                            Console.WriteLine("Error: format is incorrect");
                            BootloaderResult = 4;
                            return;
                        }
                        if (BYTES.Length < countAdr)
                        {
                            int start = BYTES.Length;
                            Array.Resize(ref BYTES, countAdr);
                            for (int c = start; c < countAdr; c++)
                            {
                                BYTES[c] = 0xFF;
                            }
                        }
                        Array.Resize<byte>(ref Data, Data.Length + BYTES.Length);
                        System.Array.Copy(BYTES, 0, Data, Data.Length - BYTES.Length, BYTES.Length);//суммируем данные
                    }
                }

                // End-of-file record. The image is laid into a 0xFF block running from the start
                // address to EndAddr and summed as 16-bit little-endian words in a wrapping
                // ushort, so bytes 34 12 add 0x1234. Size and start go in a Calculate_Checksum
                // request; a match is followed by a reset request and result 0 after 1 s. An image
                // longer than the block makes the copy throw (result 4).
                if (EndLine == 1)
                {
                    uint sizeBlock = (EndAddr - BitConverter.ToUInt16(tempAddr, 0)) + 1;// увеличить на размер блоков под флеш память НА МК


                    byte[] Dt = new byte[sizeBlock];
                    for (int i3 = 0; i3 < sizeBlock; i3++)
                    {
                        Dt[i3] = 0xFF;
                    }

                    System.Array.Copy(Data, 0, Dt, 0, Data.Length);

                    CorrCheckSumm = 0;
                    for (int i3 = 0; i3 < sizeBlock; i3 += 2)
                    {
                        CorrCheckSumm += Dt[i3];
                        CorrCheckSumm += (ushort)(Dt[i3 + 1] << 8);
                    }

                    byte[] CheckSumm = BitConverter.GetBytes(CorrCheckSumm);

                    TestConnect = new byte[10];
                    byte[] TempSize = BitConverter.GetBytes(sizeBlock);
                    TestConnect[0] = 0x55;
                    TestConnect[1] = 0x08;
                    TestConnect[2] = TempSize[0];
                    TestConnect[3] = TempSize[1];
                    TestConnect[4] = TempSize[2];
                    TestConnect[5] = TempSize[3];
                    TestConnect[6] = tempAddr[0];
                    TestConnect[7] = tempAddr[1];
                    TestConnect[8] = 0x00;
                    TestConnect[9] = 0x00;
                    if (!BootloaderCheckSumm(TestConnect, 200, CheckSumm, Addr))
                    {
                        Console.WriteLine("Error : check summ");
                        BootloaderResult = 7;
                        return;
                    }
                    TestConnect[0] = 0x55;
                    TestConnect[1] = 0x09;
                    TestConnect[2] = 0x00;
                    TestConnect[3] = 0x00;
                    TestConnect[4] = 0x00;
                    TestConnect[5] = 0x00;
                    TestConnect[6] = 0x00;
                    TestConnect[7] = 0x00;
                    TestConnect[8] = 0x00;
                    TestConnect[9] = 0x00;
                    if (!BootloaderReset(TestConnect, Addr))
                    {
                        Console.WriteLine("Error : reset");
                        BootloaderResult = 8;
                        return;
                    }

                    Thread.Sleep(1000);
                    BootloaderResult = 0;
                    return;
                }
            }
            // Reached when the file has no record of type 1.
            Console.WriteLine("Error : file does not exist");
            BootloaderResult = 2;
            return;
        }

        /// <summary>
        /// "" and "0" both address the broadcast name; "0" also selects PLAYLIST_SET_SYNC through
        /// Flag_PLAYLIST_SET_SYNC.
        /// </summary>
        public override void PI_Send_Player_CMD(string Name, int CMD, string CMD_Send)
        {
            string[] DevName = { Name };
            if ((Name == "") || (Name == "0"))
            {
                DevName[0] = DeviceName_Broadcast;
            }
            if (Name == "0")
            {
                Flag_PLAYLIST_SET_SYNC = true;
            }
            else
            {
                Flag_PLAYLIST_SET_SYNC = false;
            }
            PI_Send_Player_CMD(DevName, CMD, CMD_Send);
        }

        public override void PI_Send_Player_CMD(string Name, int CMD, string CMD_Send, int TimeForSync)
        {
            string[] DevName = { Name };
            if ((Name == "") || (Name == "0"))
            {
                DevName[0] = DeviceName_Broadcast;
            }
            if (Name == "0")
            {
                Flag_PLAYLIST_SET_SYNC = true;
            }
            else
            {
                Flag_PLAYLIST_SET_SYNC = false;
            }
            PI_Send_Player_CMD(DevName, CMD, CMD_Send, TimeForSync);
        }

        public override void PI_Send_Player_CMD(string[] Name, int CMD, string CMD_Send)
        {

            PI_Send_Player_CMD(Name, CMD, CMD_Send, 0);

        }
        /// <summary>
        /// Static playlist timer. AutoReset is true, but the handler disables it after each run, so
        /// it fires once per enabling, 90 s after it was last enabled.
        /// </summary>
        private static System.Timers.Timer TimerSetPlaylisyt;

        private static int TimeoutSetPlaylist = 90;

        private static void SetTimerRSetPlaylisyt()
        {
            // Создаем таймер със значением интервала в миллисекундах.
            TimerSetPlaylisyt = new System.Timers.Timer(TimeoutSetPlaylist * 1000);
            // Подписываемся на событие Elapsed
            TimerSetPlaylisyt.Elapsed += OnTimedSetPlaylisytEvent;
            // Устанавливаем повторение
            TimerSetPlaylisyt.AutoReset = true;
            TimerSetPlaylisyt.Enabled = false;
        }


        /// <summary>
        /// Runs on a thread-pool thread when the timer elapses. It resends the current playlist to
        /// the broadcast name with the sync variant, uses the same Mode 0 fallback as
        /// PI_Diagnostic_Off, and sets MainClass.Flag_AutoSetPlaylist to 1.
        /// </summary>
        private static void OnTimedSetPlaylisytEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                Console.WriteLine("SetPlaylist = " + MainClass.SettingLocal.PlaylistName + " automatically");
                MainClass.Flag_AutoSetPlaylist = 1;
                MainClass.CMD_SYNC.code = 2014;
                MainClass.CMD_SYNC.data = "";
                if (MainClass.Mode == 1)//для карт памяти
                {
                    Task.Run((Action)delegate 
                    {
                        MainClass.RS232Port.PI_Send_Player_CMD("0", 2014, MainClass.SettingLocal.PlaylistName);
                    });/// Так надо !!!
                }
                else if (MainClass.Mode == 0)//КРМ
                {
                    bool Flg = MainClass.SettingLocal.PlaylistName.Trim().StartsWith(MainClass.SettingLocal.PathPlaylistsCRM);
                    if (MainClass.SettingLocal.PathPlaylistsCRM == "")
                    {
                        Flg = false;
                    }
                    if (!Flg)//если пустой -  не crm плейлист
                    {
                        MainClass.SettingLocal.PlaylistName = MainClass.SettingLocal.PathPlaylistsCRM + "playlist.txt";//защита чтобы не был локальный плейлист в плеер режиме
                    }
                    Task.Run((Action)delegate 
                    {
                        MainClass.RS232Port.PI_Send_Player_CMD("0", 2014, MainClass.SettingLocal.PlaylistName);
                    });/// Так надо !!!
                }
            }
            catch 
            {
                Console.WriteLine("Error SetPlaylist automatically");
            }

            TimerSetPlaylisyt.Enabled = false;
        }

        /// <summary>
        /// Main player sender. If RS232.FlagBuzy485CMD is already set, the call is dropped.
        /// Otherwise the flag is set and stays set on success; this method clears it only on its
        /// unknown-code and error paths. Code 2014 sends a playlist name and 2102 a player verb;
        /// any other code returns without sending.
        /// </summary>
        public override void PI_Send_Player_CMD(string[] Name, int CMD, string CMD_Send, int TimeForSync)
        {
            if (RS232.FlagBuzy485CMD == false)
            {
                try
                {
                    // A pending automatic playlist send is cancelled here.
                    TimerSetPlaylisyt.Enabled = false;
                }
                catch { }

                RS232.FlagBuzy485CMD = true;

                Mutex485CMD.WaitOne(4000);
                MainClass.TimeOut485CMD = 0;

                try
                {
                    uint[] Num = new uint[Name.Length];
                    int c = 0;
                    foreach (string name in Name)
                    {
                        Num[c] = Convert.ToUInt32(name.Substring(3));
                        c++;
                    }

                    ushort cmd = 0;
                    byte[] TextCmd = { 0x00 };
                    int count = 0;

                    MainClass.CMD_SYNC.data = CMD_Send;
                    if (CMD == 2014)
                    {
                        MainClass.CMD_SYNC.code = 2014;
                        if (Flag_PLAYLIST_SET_SYNC)
                        {
                            cmd = (ushort)CMD485.PLAYLIST_SET_SYNC;
                        }
                        else
                        {
                            cmd = (ushort)CMD485.PLAYLIST_SET;
                            MainClass.CMD_SYNC.code = 0;
                        }
                        TextCmd = System.Text.Encoding.UTF8.GetBytes(CMD_Send);
                        count = TextCmd.Length;
                    }
                    else if (CMD == 2102)
                    {
                        MainClass.CMD_SYNC.code = 2102;
                        // The verb is the first space-separated word. goto sends only the second
                        // word as text, and addMedia sends everything after the verb. An unknown
                        // verb leaves cmd at 0 and no text, and it is still sent.
                        string[] array = CMD_Send.Split(' ').ToArray();
                        switch (array[0])
                        {
                            case "play":
                                {
                                    cmd = (ushort)CMD485.Play;
                                    break;
                                }
                            case "stop":
                                {
                                    cmd = (ushort)CMD485.Stop;
                                    break;
                                }
                            case "pause":
                                {
                                    cmd = (ushort)CMD485.Pause;
                                    break;
                                }
                            case "prev":
                                {
                                    cmd = (ushort)CMD485.Prev;
                                    break;
                                }
                            case "next":
                                {
                                    cmd = (ushort)CMD485.Next;
                                    break;
                                }
                            case "SyncTime":
                                {
                                    cmd = (ushort)CMD485.SyncTime;
                                    break;
                                }
                            case "goto":
                                {
                                    cmd = (ushort)CMD485.GOTO;
                                    TextCmd = System.Text.Encoding.UTF8.GetBytes(array[1]);
                                    count = TextCmd.Length;
                                    break;
                                }
                            case "addMedia":
                                {
                                    cmd = (ushort)CMD485.Add_Media;
                                    TextCmd = System.Text.Encoding.UTF8.GetBytes(CMD_Send.Substring(array[0].Length + 1));
                                    count = TextCmd.Length;
                                    break;
                                }
                        }
                    }
                    else
                    {
                        Mutex485CMD.ReleaseMutex();
                        RS232.FlagBuzy485CMD = false;
                        return;
                    }

                    // Waits, checking every 10 ms, until the local clock is within the first 40 ms
                    // of a second, so the time below is taken just after a second boundary. This
                    // can take up to about 960 ms.
                    while (DateTime.Now.Millisecond > 40)
                    {
                        Thread.Sleep(10);
                    }

                    DateTime Date = DateTime.UtcNow;
                    int sec = 0;
                    // Execution time in seconds since UTC midnight plus SYNC_DELAY_TIME: 13:05:07
                    // with a delay of 3 gives 47107 + 3 = 47110. A non-zero TimeForSync replaces
                    // it.
                    if (TimeForSync == 0)
                    {
                        sec = (Date.Hour * 3600) + (Date.Minute * 60) + Date.Second + MainClass.SettingLocal.SYNC_DELAY_TIME;
                    }
                    else
                    {
                        sec = TimeForSync;
                    }


                    MainClass.CMD_SYNC.Time = Convert.ToInt64(sec);
                    byte[] time = BitConverter.GetBytes(sec);
                    // Payload: the 4-byte time followed by the text, if any.
                    byte[] Data = new byte[count + time.Length];
                    System.Array.Copy(time, 0, Data, 0, time.Length);
                    if (count != 0)
                    {
                        System.Array.Copy(TextCmd, 0, Data, time.Length, TextCmd.Length);//суммируем данные
                    }

                    MainClass.CMD_SYNC.Time = Convert.ToInt64(sec);
                    MainClass.CMD_SYNC.code = CMD;
                    MainClass.CMD_SYNC.data = CMD_Send;

                    Console.WriteLine("TimeForSync = " + TimeForSync);
                    Console.WriteLine("TimeNow = " + ((Date.Hour * 3600) + (Date.Minute * 60) + Date.Second));
                    Console.WriteLine("MainClass.CMD_SYNC.Time = " + MainClass.CMD_SYNC.Time);
                    Console.WriteLine("MainClass.CMD_SYNC.code = " + MainClass.CMD_SYNC.code);
                    Console.WriteLine("MainClass.CMD_SYNC.data = " + MainClass.CMD_SYNC.data);

                    if (FlagEncript)
                    {
                        PI_SEND_CMD_ENCRYPT(Num, cmd, Data, 1);
                    }
                    else
                    {
                        // Unencrypted sends repeat SYNC_DELAY_TIME * 2 times. With one address and
                        // a delay of 3, that is 6 sends of about 352 ms, roughly 2.1 s, inside the
                        // 3 s lead.
                        PI_SEND_CMD_NO_ENCRYPT(Num, (ushort)(cmd | 0x4000), Data, MainClass.SettingLocal.SYNC_DELAY_TIME * 2);
                    }
                    MainClass.FlagDellay = false;
                }
                catch
                {
                    Console.WriteLine("Error 485: CMD Player " + CMD_Send);
                    RS232.FlagBuzy485CMD = false;
                }
                Mutex485CMD.ReleaseMutex();
            }
        }




        /// <summary>
        /// Broadcasts the master time. The payload is a double Unix timestamp of UtcNow, the 32-bit
        /// TIME_SYNC, the address count in bytes 12-13, bytes 14-15 (zero here, filled by the
        /// encrypted path) and a flag byte last. The flag is 1 in Mode 0, or when any known device
        /// lacks Status bit 0x02, 0x08 or 0x10. If all devices are at 0x1A, the flag is 0 outside
        /// Mode 0.
        /// </summary>
        public override void PI_SyncTime()
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                double TimeStamp = ConvertToUnixTimestamp(DateTime.UtcNow);
                int timeSync = Convert.ToInt32(MainClass.TIME_SYNC);

                byte[] Utc = BitConverter.GetBytes(TimeStamp);
                byte[] Local = BitConverter.GetBytes(timeSync);
                byte[] Data = new byte[Local.Length + Utc.Length + 4 + 1];
                Array.Copy(Utc, 0, Data, 0, Utc.Length);
                Array.Copy(Local, 0, Data, Utc.Length, Local.Length);

                uint[] Num = new uint[MainClass.MainWall.Wall.DeviceStatus.Length];
                int count = 0;
                byte FlagBroadcast = 0;
                bool FlagBuff = false;
                foreach (var a in MainClass.MainWall.Wall.DeviceStatus)
                {
                    FlagBuff = false;
                    Num[count] = Convert.ToUInt32(a.Name.Substring(3));
                    count++;

                    // BitArray over the Status value puts 0x02 at index 1, 0x08 at index 3 and
                    // 0x10 at index 4.
                    BitArray Status = new BitArray(BitConverter.GetBytes((Int16)a.Status));//Status
                    if ((Status[3] == true) && (Status[4] == true))
                    {
                        FlagBuff = true;
                    }
                    else
                    {
                        FlagBuff = false;
                    }
                    if (Status[1] == false)
                    {
                        FlagBuff = false;
                    }

                    if (FlagBuff == false)
                    {
                        FlagBroadcast = 1;
                    }
                }

                if(MainClass.Mode == 0)
                {
                    FlagBroadcast = 1;
                }

                // The device list only feeds the flag; the frame goes to the broadcast name, and
                // Num.Length (1) fills the count bytes.
                Num = new uint[1] { Convert.ToUInt32(DeviceName_Broadcast.Substring(3)) };
                Array.Copy(BitConverter.GetBytes(Num.Length), 0, Data, Utc.Length + Local.Length, 2);
                Data[Data.Length - 1] = FlagBroadcast;

                ushort cmd = (ushort)(CMD485.Set_Time);
                if (FlagEncript)
                {
                    PI_SEND_CMD_ENCRYPT(Num, cmd, Data, 1);
                }
                else
                {
                    PI_SEND_CMD_NO_ENCRYPT(Num, (ushort)(cmd | 0x4000), Data, 1);
                }
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }

        /// <summary>
        /// Networks are joined as ssid;password;type groups separated by ';', so two networks give
        /// six fields, the layout Set_Networks splits in threes.
        /// </summary>
        public override void PI_Send_Networks(NetworksConfigClass.StructNetwork[] Networks)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[1];
                Num[0] = Convert.ToUInt32(DeviceName_Broadcast.Substring(3));

                string Net = "";
                foreach (NetworksConfigClass.StructNetwork item in Networks)
                {
                    if (Net != "")
                    {
                        Net += ";";
                    }
                    Net = Net + item.Ssid + ";" + item.Password + ";" + item.WifiType;
                }
                byte[] Networks485 = System.Text.Encoding.UTF8.GetBytes(Net);

                ushort cmd = (ushort)((ushort)CMD485.Set_Networks | 0x4000);
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, Networks485, 1);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }

        /// <summary>
        /// Name is parsed whole; the three result bytes are sent three times with the 0x4000 bit.
        /// </summary>
        public override void Stop_Casino(string Name, byte Result1, byte Result2, byte Result3)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[1];
                Num[0] = Convert.ToUInt32(Name);

                ushort cmd = (ushort)((ushort)CMD485.Stop_Casino | 0x4000);
                byte[] Result = new byte[3];
                Result[0] = Result1;
                Result[1] = Result2;
                Result[2] = Result3;
                PI_SEND_CMD_NO_ENCRYPT(Num, cmd, Result, 3);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }

        /// <summary>
        /// Unlike Stop_Casino and the joystick methods, this name goes through PI_Diagnostic_On,
        /// which drops its first three characters.
        /// </summary>
        public override void PI_Diagnostic_On_Casino(string Name)
        {
            string[] DevName = { Name };
            PI_Diagnostic_On(DevName);
        }

        /// <summary>
        /// Helper for the joystick methods below. The name is parsed whole as the address, and the
        /// command is sent once with the 0x4000 bit and no data.
        /// </summary>
        private void sendCMD(string Name, ushort CMD)
        {
            Mutex485CMD.WaitOne(5000);
            try
            {
                uint[] Num = new uint[1];
                Num[0] = Convert.ToUInt32(Name);
                PI_SEND_CMD_NO_ENCRYPT(Num, (ushort)(CMD | 0x4000), null, 1);
            }
            catch { }
            Mutex485CMD.ReleaseMutex();
        }

        public override void Pi_Joysticks_UP(string Name) 
        {
            sendCMD(Name, (ushort)CMD485.Joysticks_UP);
        }
        public override void Pi_Joysticks_Down(string Name)
        {
            sendCMD(Name,(ushort)CMD485.Joysticks_Down);
        }
        public override void Pi_Joysticks_Left(string Name)
        {
            sendCMD(Name, (ushort)CMD485.Joysticks_Left);
        }
        public override void Pi_Joysticks_Right(string Name)
        {
            sendCMD(Name, (ushort)CMD485.Joysticks_Right);
        }
        public override void Pi_Joysticks_Shoot(string Name)
        {
            sendCMD(Name, (ushort)CMD485.Joysticks_Shoot);
        }
        public override void Pi_Joysticks_Zoom_IN(string Name)
        {
            sendCMD(Name, (ushort)CMD485.Joysticks_Zoom_IN);
        }            
        public override void Pi_Joysticks_Zoom_Out(string Name)
        {
            sendCMD(Name, (ushort)CMD485.Joysticks_Zoom_Out);
        }        
        public override void Pi_Joysticks_Assemble(string Name)
        {
            sendCMD(Name, (ushort)CMD485.Joysticks_Assemble);
        }       
        public override void Pi_Joysticks_Disassemble(string Name)
        {
            sendCMD(Name, (ushort)CMD485.Joysticks_Disassemble);
        }

    }
}
