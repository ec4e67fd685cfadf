/*
 * Receives newline-separated serialized ErrorWarningCRM messages from a connected socket and acts
 * on each one by its numeric code: firmware/FPGA update results, key loading, SD card insert and
 * eject playback, playlist selection, diagnostic file cleanup, device mode, LED color and
 * rotation. SetupRecieveCallback starts one asynchronous read into the shared 16 KB buffer.
 * OnRecievedData runs when that read completes: it copies the bytes through GetRecievedData,
 * decodes and dispatches each line, and then starts the next read, so one read at a time is
 * pending per client. Many handlers change shared MainClass state and send the message,
 * re-serialized, to MainClass.ServisCRM. A zero-byte read closes the socket and ends the cycle.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Linq;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;
using System.Threading;
using RSAEncryptionLib;

namespace CyvoLin
{
    /// <summary>
    /// Wraps one socket; the instance itself is passed as the async state of each read, so the
    /// callback can find its socket and buffer.
    /// </summary>
    class SocketChatClient
    {
        /// <summary>
        /// Only stores the socket; no read starts until SetupRecieveCallback is called.
        /// </summary>
        public SocketChatClient(Socket sock)
        {
            m_sock = sock;
        }

        Socket m_sock;   
        /// <summary>
        /// Receive buffer reused by every read on this client; its length of 16384 caps how many
        /// bytes one read returns, and GetRecievedData copies out the filled part before the next
        /// read overwrites it.
        /// </summary>
        public byte[] m_byBuff = new byte[16384];
        public Socket Sock { get { return m_sock; } }

        /// <summary>
        /// Static, so shared by all clients; mode 0x02 in OnRecievedData sets it to true and
        /// nothing in this class sets it back.
        /// </summary>
        public static bool DiagnosticMode = false;
        /// <summary>
        /// Static list shared by all clients that collects the serialized text of forwarded update
        /// and SD card messages; it is separate from MainClass.MessageCRM, which receives numeric
        /// codes.
        /// </summary>
        public static ArrayList MessageCRM = new ArrayList();
        /// <summary>
        /// Starts one asynchronous read filling m_byBuff from offset 0 and passes this instance as
        /// state. An exception here is swallowed, which leaves no read pending, so this client
        /// receives nothing further.
        /// </summary>
        public void SetupRecieveCallback()
        {
            try
            {
                    AsyncCallback recieveData = new AsyncCallback(OnRecievedData);
                    m_sock.BeginReceive(m_byBuff, 0, m_byBuff.Length, SocketFlags.None, recieveData, this);           
            }
            catch(Exception)
            {
                
            }
        }
        /// <summary>
        /// Метод принимающий данные от сервиса
        /// </summary>
        /// <param name="ar"></param>
        /// <returns></returns>
        public byte[] GetRecievedData(IAsyncResult ar)
        {
            // Stays 0 if EndReceive throws, so a failed read yields an empty array and the caller
            // treats it like a closed connection.
            int nBytesRec = 0;
            try
            {
                nBytesRec = m_sock.EndReceive(ar);

            }
            catch
            {

                
            }

            // Copies only the bytes actually received: a 120-byte read gives a 120-byte array,
            // even though m_byBuff holds 16384.
            byte[] byReceive = new byte[nBytesRec];
            Array.Copy(m_byBuff, byReceive, nBytesRec);
          
            return byReceive;
           
        }
        public void OnRecievedData(IAsyncResult ar)
        {
            // The client is taken from AsyncState, which is the instance passed to BeginReceive in
            // SetupRecieveCallback.
            SocketChatClient client = (SocketChatClient)ar.AsyncState;
            byte[] byReceive = client.GetRecievedData(ar);

            string  sUpdate = "";

            // Zero bytes means the peer closed the connection or EndReceive failed; the socket is
            // closed and, because the method returns without starting a new read, receiving stops
            // for this client.
            if (byReceive.Length < 1)
            {
                try
                {
                    client.Sock.Close();           
                }
                catch (Exception)
                {
                    
                }
                return;
            }
            IPEndPoint remoteIpEndPoint = client.Sock.RemoteEndPoint as IPEndPoint;

            string remoteIP = remoteIpEndPoint.Address.ToString();

            IPAddress ClientEndAddress = IPAddress.Parse(remoteIP);


            ErrorWarningCRM Msg = new ErrorWarningCRM();
       
            // Placeholder single-slot array, replaced by the split result below.
            string[] smas = new string[1];

            try
            {
                // Each read is decoded on its own, so lines are taken only from the bytes of this
                // read. A trailing newline yields an empty last element, which is still passed to
                // DeSerialization.
                string Request = System.Text.Encoding.UTF8.GetString(byReceive);
                Console.WriteLine(Request);
                smas = Request.Split('\n').ToArray<string>();
              }
            catch
            {


                // If decoding or splitting fails, this buffer is dropped and the next read is
                // started.
                client.SetupRecieveCallback();
                return;
            }
            


       

            // One try wraps the whole loop: an exception from any line, such as a non-numeric
            // value for code 5001, skips the remaining lines of this buffer and goes straight to
            // starting the next read.
            try
            {
                foreach (string m in smas)
                {


                    // Msg is reused: each line's result replaces the previous one, so the handlers
                    // below see only the current line's code, text and value.
                    Msg = (ErrorWarningCRM)Msg.DeSerialization(m);
                    Console.WriteLine(Msg.text);

                    switch (Msg.code)
                    {
                        // Update status codes: all are forwarded to ServisCRM and recorded in
                        // MessageCRM; 5012 first runs the firmware check below.
                        case 5002:
                        case 5010:
                        case 5011:
                        case 5012:
                        case 5013:


                            if (Msg.code == 5012)
                            {


                                // Any exception in the firmware check is swallowed, so the 5012
                                // message is still forwarded below.
                                try
                                {


                                    // value is a ';'-separated list: "app;hypervsn-firmware"
                                    // splits into two items and the second matches. Each matching
                                    // item runs the check again.
                                    string[] smas_ = Msg.value.Split(';').ToArray<string>();
                                    for(int i= 0; i < smas_.Length;i++)
                                    {
                                        if(smas_[i] == "hypervsn-firmware")
                                        {
                                             
                                            // Runs Fsync before the check; the rest runs only
                                            // while MainClass.Mode is 4, with Connect called
                                            // before the FPGA check and again after it.
                                            MainClass.Fsync();

                                            if (MainClass.Mode == 4)
                                            {
                                            MainClass.Socket.Connect("", true);

                                            // Result 0 sets Mode 5 and queues 3003 and 1006.
                                            // Result 1 restores the mode from the settings file
                                            // and queues 1006. Result 2 keeps Mode 4 and queues
                                            // 3004. Result 3 restores the file mode and queues
                                            // 3004. Any other value changes nothing.
                                            switch (MainClass.СheckUpdateFPGA())
                                            {
                                                case 0:
                                                  

                                                    MainClass.Mode = 5;
  


                                                    MainClass.ModeRegistration = 2;

                                                    MainClass.MessageCRM.Add(3003);
                                                    MainClass.MessageCRM.Add(1006);
                                                    break;

                                                case 1:

                                                 

                                                    MainClass.Mode = MainClass.SettingLocal.ModeFile;

                                                    MainClass.MessageCRM.Add(1006);
                                                    // The display is reinitialized with its current R, G
                                                    // and B; only on success does set-registration.sh
                                                    // run and ModeRegistration become 3, otherwise 3005
                                                    // is queued.
                                                    if (!MainClass.Display.DisplayInit(MainClass.Display.R, MainClass.Display.G, MainClass.Display.B))
                                                    {

                                                        MainClass.ModeRegistration = 2;
                                                        MainClass.MessageCRM.Add(3005);

                             
                                                    }
                                                    else
                                                    {
                               
                                                        MainClass.BIN_BASH("/usr/share/hypervsn/core/set-registration.sh");

                                                        MainClass.ModeRegistration = 3;
                                                        Console.WriteLine("ModeRegistration = Finish");
                                                    }


                                                    break;

                                                case 2:

                                                  
                                                    MainClass.Mode = 4;


                                                    MainClass.ModeRegistration = 2;
                                                    MainClass.MessageCRM.Add(3004);

                                                    break;

                                                case 3:

                                                  

                                                    MainClass.Mode = MainClass.SettingLocal.ModeFile;
                                                    MainClass.ModeRegistration = 2;


                                                    MainClass.MessageCRM.Add(3004);

                                                    break;
                                            }


                       

                                      


                                            MainClass.Socket.Connect("", true);

                                            // After the second Connect, a set FlagActivationCRM
                                            // triggers rebootCTL.
                                            if (MainClass.FlagActivationCRM)
                                            {

                                                MainClass.rebootCTL();
                                            }
                                            }




                                        }
                                    }

             



                                }
                                catch
                                {


                                   
                                }
                            }


                           

                            // Sending is skipped while ServisCRM is null, but the text is still
                            // added to MessageCRM.
                            sUpdate = Msg.Serialization(Msg);

                            if (MainClass.ServisCRM != null)
                            {

                                MainClass.ServisCRM.Send(sUpdate);

                            }

                            //Сформулировали сообщение о запуске или завершении обновления или ошибках с обновлением


                            MessageCRM.Add(sUpdate);

                            break;
                        // Loads signature keys from FilePathForSettingLocal. A missing file is
                        // only logged, leaving any Signature already held unchanged. When FlagWall
                        // is set the 485 key loaded is the private one, otherwise the public one.
                        case 5015: //Step 2
                            if(File.Exists(MainClass.SettingLocal.FilePathForSettingLocal + "PublicKey.xml"))
                            {
                                sqLite.DigitalSign = new Signature();
                                sqLite.DigitalSign.LoadPublicKey(MainClass.SettingLocal.FilePathForSettingLocal + "PublicKey.xml");
                            }
                            else
                            {
                                Console.WriteLine(MainClass.SettingLocal.FilePathForSettingLocal + "PublicKey not found");
                            }

                            if (MainClass.FlagWall)
                            {
                                if (File.Exists(MainClass.SettingLocal.FilePathForSettingLocal + "PrivateKey485.xml"))
                                {
                                    MainClass.DigitalSign485 = new Signature();
                                    MainClass.DigitalSign485.LoadPrivateKey(MainClass.SettingLocal.FilePathForSettingLocal + "PrivateKey485.xml");
                                }
                                else
                                {
                                    Console.WriteLine(MainClass.SettingLocal.FilePathForSettingLocal + "PrivateKey485 not found");
                                }
                            }
                            else
                            if (File.Exists(MainClass.SettingLocal.FilePathForSettingLocal + "PublicKey485.xml"))
                            {
                                MainClass.DigitalSign485 = new Signature();
                                MainClass.DigitalSign485.LoadPublicKey(MainClass.SettingLocal.FilePathForSettingLocal + "PublicKey485.xml");
                            }
                            else
                            {
                                Console.WriteLine(MainClass.SettingLocal.FilePathForSettingLocal + "PublicKey485 not found");
                            }
                            // Forwarded like the update codes, but not added to MessageCRM.
                            sUpdate = Msg.Serialization(Msg);

                            if (MainClass.ServisCRM != null)
                            {

                                MainClass.ServisCRM.Send(sUpdate);

                            }

                          
                            break;


                        

                        // SD card inserted: VLC's playlist and PlayList are cleared, and the
                        // downloading notification is added if its file exists. Playback then
                        // jumps to item 1, and after 200 ms the display is turned on and set
                        // blinking.
                        case 5000: //SDCard On

  
                   




                            MainClass.FlagSDCard = true;
                    
               


                            MainClass.VLC.Send("clear");

                            PlayList.ListPlayClear();

                            if(File.Exists(MainClass.SettingLocal.FilePathForLogo + MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Downloading.Default, NotificationType.Default)))
                            {
                                MainClass.VLC.Send("add " + MainClass.SettingLocal.FilePathForLogo + MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Downloading.Default, NotificationType.Default));

                            }

                            
                            MainClass.VLC.Send("goto 1");

                            Thread.Sleep(200);


                            MainClass.Display.Display_OFF = false;

                            MainClass.Display.BlinkOn();



                            sUpdate = Msg.Serialization(Msg);

                            if (MainClass.ServisCRM != null)
                            {

                                MainClass.ServisCRM.Send(sUpdate);

                            }


                            MessageCRM.Add(sUpdate);

                            break;
                        // Same sequence as 5000, also setting FlagSDCard to true. A non-zero value
                        // first adds the update-error notification, then the eject notification is
                        // added; with value "1" and both files present VLC holds two items and
                        // plays the first.
                        case 5001: //SDCard Off

                            MainClass.FlagSDCard = true;
                            MainClass.VLC.Send("clear");

                            PlayList.ListPlayClear();



                            // Convert.ToInt32 runs before File.Exists, so a non-numeric value
                            // throws here and the outer catch ends processing of this buffer.
                            if (Convert.ToInt32(Msg.value) != 0 && File.Exists(MainClass.SettingLocal.FilePathForLogo + MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Error.UpdateSD, NotificationType.Error)))
                            {
                               

                                MainClass.VLC.Send("add " + MainClass.SettingLocal.FilePathForLogo + MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Error.UpdateSD, NotificationType.Error));
                            }
                            if (File.Exists(MainClass.SettingLocal.FilePathForLogo + MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.EjectSD.Default, NotificationType.Default)))
                            {
  


                                MainClass.VLC.Send("add " + MainClass.SettingLocal.FilePathForLogo + MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.EjectSD.Default, NotificationType.Default));
                            }


                            MainClass.VLC.Send("goto 1");

                            Thread.Sleep(200);


                            MainClass.Display.Display_OFF = false;

                            MainClass.Display.BlinkOn();



                            sUpdate = Msg.Serialization(Msg);

                            if (MainClass.ServisCRM != null)
                            {

                                MainClass.ServisCRM.Send(sUpdate);

                            }


                            MessageCRM.Add(sUpdate);

                            break;

                        // Selects Playlist.txt both in memory and in the settings file; nothing is
                        // sent to ServisCRM.
                        case 4008: // Переключиться на плелист
                            MainClass.FlagSDCard = true;

      

                            MainClass.SettingLocal.PlaylistName = "Playlist.txt";

                   





                            //Записываем настройки в файл
                            try
                            {
                                XmlDocument doc = new XmlDocument();
                                // Reads from PlayList.FilePathForSettingLocal, not the
                                // MainClass.SettingLocal path used elsewhere in this method.
                                doc.Load(PlayList.FilePathForSettingLocal + "SettingLocal.xml");
                                // Only direct children of the root are searched, and only the
                                // first PlaylistName is changed; if none exists, the file is
                                // rewritten unchanged.
                                foreach (XmlNode xnode in doc.DocumentElement)
                                {

                                    if (xnode.Name == "PlaylistName")
                                    {

                                        xnode.InnerText = "Playlist.txt";
                                        break;
                                    }

                                }

                                // StreamWriter truncates and rewrites the whole file, followed by
                                // Fsync. Any failure is ignored, leaving PlaylistName changed in
                                // memory only.
                                using (var writer = new StreamWriter(PlayList.FilePathForSettingLocal + "SettingLocal.xml"))
                                {
                                    doc.Save(writer);

                                    writer.Flush();
                                 
                                }

                                MainClass.Fsync();
                            }
                            catch
                            {


                            }


                            break;

                        case 5014: //Удалить все файлы связанные с диагностикой

     

                            try
                            {
                                // Mask.png is resolved against the working directory. If
                                // CopyDiagnostic.mp4 exists, it replaces the diagnostic
                                // notification file by copy then delete, with Fsync between steps.
                                if (File.Exists(MainClass.SettingLocal.FilePathForConvertDiagnostic + "DiagnosticVideo"))
                                {
                                    File.Delete(MainClass.SettingLocal.FilePathForConvertDiagnostic + "DiagnosticVideo");
                                }

                                if (File.Exists("Mask.png"))
                                {
                                    File.Delete("Mask.png");
                                }
                                MainClass.Fsync();

                               if(File.Exists(MainClass.SettingLocal.FilePathForLogo + "CopyDiagnostic.mp4"))
                                {
                                    string fileName = MainClass.Notification.GetFileName(MainClass.SettingLocal.FilePathForLogo, MainClass.Notification.Settings.Diagnostic.Default, NotificationType.ConvertDiagnostic);
                                    if (System.IO.File.Exists(MainClass.SettingLocal.FilePathForLogo + fileName))
                                    {
                                        System.IO.File.Delete(MainClass.SettingLocal.FilePathForLogo + fileName);
                                    }

                                    MainClass.Fsync();
                                    File.Copy(MainClass.SettingLocal.FilePathForLogo + "CopyDiagnostic.mp4", MainClass.SettingLocal.FilePathForLogo + fileName, true);
                                    MainClass.Fsync();
                                    File.Delete(MainClass.SettingLocal.FilePathForLogo + "CopyDiagnostic.mp4");

                                    MainClass.Fsync();

                                    string[] smas__ = new string[2];

                                    // When a barcode name is set, the name and TempHash are
                                    // written as two lines to DiagonsticTempFlag.
                                    if(MainClass.TempNameBarcode != "")
                                    {

                                        smas__[0] = MainClass.TempNameBarcode;
                                        smas__[1] = MainClass.TempHash;
                                        System.IO.File.WriteAllLines(MainClass.SettingLocal.FilePathForConvertDiagnostic + "DiagonsticTempFlag", smas__);
                                        MainClass.Fsync();

                                    }

                                  

                                  

                                }

                                // Clears FlagSDCard, releases mut_FFMPEG and returns to playlist
                                // mode; the catch repeats these three steps, so they also run when
                                // a file step throws.
                                MainClass.FlagSDCard = false;

                                MainClass.mut_FFMPEG.ReleaseMutex();

                           
                                MainClass.SetModePlaylist();

                     

           



                            }
                            catch(Exception ex)
                            {
                                MainClass.FlagSDCard = false;

                                MainClass.mut_FFMPEG.ReleaseMutex();

                               
                                MainClass.SetModePlaylist();

                      

                                Console.WriteLine(ex.ToString());

                            }


                            break;
 
                        // temp.mp4 is resolved against the working directory. mut_FFMPEG is
                        // released here too, without a try, so an exception goes to the outer
                        // catch.
                        case 5016: //Конвертация диагностики была прервана пользователем
                            if (File.Exists("temp.mp4"))
                            {
                                File.Delete("temp.mp4");
                            }
                            MainClass.Fsync();
                            MainClass.mut_FFMPEG.ReleaseMutex();

                            break;

                        // value is parsed as a byte, so "300" or text throws and is swallowed with
                        // no mode change. Values 0 and 2 turn the NTP client on, 1 turns it off,
                        // and 2 also sets DiagnosticMode. Every parsed value, including others
                        // such as 3, is then passed to SetMode.
                        case 4023://Set Mode
                            try
                            {
                                byte b = Convert.ToByte(Msg.value);

                         
                                switch (b)
                                {
                                    case 0x00: //Normal Mode
                                        MainClass.Network_NTP_Client_ON();
                                        break;

                                    case 0x01: //Energy Mode
               
                                        MainClass.Network_NTP_Client_OFF();
                                        break;

                                    case 0x02: //Diagnostic Mode
                                        DiagnosticMode = true;
                                        MainClass.Network_NTP_Client_ON();
                        
                                        break;


                                }


                                MainClass.SetMode(b);
                               Console.WriteLine("Set Mode = " + b);

                            }
                            catch
                            {
                           
                            }


                            break;
                        // value is "r;g;b", such as "255;128;0". Fewer than three parts, or a part
                        // over 255, throws and logs "Error Set Color". The display is
                        // reinitialized only if some channel differs from SettingLocal.
                        case 4029: //Set Color LEDs Matrix
                            try
                            {

                                string[] smas_ = Msg.value.Split(';').ToArray<string>();
                                byte r = Convert.ToByte(smas_[0]);
                                byte g = Convert.ToByte(smas_[1]);
                                byte b = Convert.ToByte(smas_[2]);
                                if (MainClass.SettingLocal.R != r ||

                                  MainClass.SettingLocal.G != g ||

                                  MainClass.SettingLocal.B != b)
                                {

                                    MainClass.Display.InitBrightnessDisplay(r, g, b);

                                    Console.WriteLine("Set Color = " + r +" "+ g +" "+ b);
                                }

                            }
                            catch
                            {

                                Console.WriteLine("Error Set Color");

                            }

                            break;
                        // value must parse as an Int32, such as "90"; a parse failure logs "Error
                        // Set Angle" instead of rotating.
                        case 4020: //Set angle Rotation 

                            try
                            {

    
                                int angle = Convert.ToInt32(Msg.value);

                   
                                MainClass.Display.Rotation(angle);

                                Console.WriteLine("Set NewAngle = " + Msg.value);

                            }
                            catch
                            {

                                Console.WriteLine("Error Set Angle");

                            }

                            break;


    
                        // Unknown codes are ignored and not forwarded.
                        default:
                   
                            break;

                    }



                }







              






            }
            catch
            {

              

            }


            // Starts the next read only after every line has been handled, so reads on this client
            // never overlap and m_byBuff is not overwritten during processing.
            client.SetupRecieveCallback();




        }
    }
}
