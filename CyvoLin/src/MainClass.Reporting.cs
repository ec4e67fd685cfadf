/*
 * Persists device state, reports playback and faults to the CRM service, answers the core over a
 * socket, measures free disk space and flashes the FPGA before rebooting. Settings go to the local
 * config files, either encrypted or by editing one element of SettingLocal.xml. Playback reports
 * are read from PlayList.ListForPlay and the shared Analitic_Media record and are sent only while
 * FlagConnectCRM is set. SendCRM_Analitic has to be called on each change of item, because it
 * closes out the previous item before it starts tracking the new one. An FPGA update sets Mode and
 * FlagUpdateXSVF, writes the image, clears DateUpdate, deletes the image and restarts through
 * rebootCTL.
 */
using System;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;

namespace CyvoLin
{
    partial class MainClass
    {

        #region Методы

        /// <summary>
        /// Метод записывает хэш и статус активации.
        /// </summary>
        static void SetActivationCRM()
        {
            // The activation record is built from the device DNA and the hardware ID, joined as
            // "DNA:HARDWARE", with the activation flag on the next line.
            string DNA = Display.ReadDNA();
            string HARDWARE = Display.ReadHardware();

            // The whole two-line text is encrypted as one string, so the file holds a single
            // encrypted entry and overwrites any earlier record.
            string[] s = { Crypto.Encrypt(DNA + ":" + HARDWARE + "\n" + FlagActivationCRM.ToString(), "CONFIG_PASSPHRASE_PLACEHOLDER") };
            File.WriteAllLines(SettingLocal.FilePathForConfig + "config", s);
            Fsync();
        }
        /// <summary>
        /// Метод рестарта устройства.
        /// </summary>
        static void DeviceReboot()
        {
            Display.СircleOn();
            // The reboot runs through bash, and nothing waits for the process to finish.
            Process p = new Process { StartInfo = { FileName = "/bin/bash", Arguments = "-c \" reboot \"", UseShellExecute = false, RedirectStandardOutput = true } };
            p.Start();
        }

        /// <summary>
        /// Метод записывает значение необходимости автообновления.
        /// </summary>
        static void SaveFlagAutoUpdateFPGA()
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                // A missing or malformed SettingLocal.xml throws, and the empty catch below then
                // drops the update without any report.
                xml.Load(SettingLocal.FilePathForSettingLocal + "SettingLocal.xml");
                // Only the direct children of the root are scanned, and only the first
                // AutoUpdateFPGA element changes; if there is none, the document is saved
                // unchanged.
                foreach (XmlNode Node in xml.DocumentElement)
                {
                    if (Node.Name == "AutoUpdateFPGA")
                    {
                        Node.InnerText = SettingLocal.FlagAutoUpdateFPGA.ToString();
                        break;
                    }
                }
                SettingLocal.SaveSetting(xml);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Метод записывает дату обновления.
        /// </summary>
        static void SaveDateUpdate()
        {
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(SettingLocal.FilePathForSettingLocal + "SettingLocal.xml");
                // This works like SaveFlagAutoUpdateFPGA, except that it changes the first
                // top-level DateUpdate element.
                foreach (XmlNode Node in xml.DocumentElement)
                {
                    if (Node.Name == "DateUpdate")
                    {
                        Node.InnerText = SettingLocal.DateUpdate.ToString();
                        break;
                    }
                }
                SettingLocal.SaveSetting(xml);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Метод отправки статистических данных мультимедии.
        /// </summary>
        /// <param name="type">Тип сообщения.</param>
        /// <param name="CountVideo">Позиция элемента в слписке вопроизведения.</param>
        /// <param name="startDate">Дата начала вопроизведения.</param>
        /// <param name="endDate">Дата окончания вопроизведения.</param>
        static void SendCRM_Servise(string type, int CountVideo, DateTime startDate, DateTime endDate)
        {
            // Without a loaded playlist, nothing is logged or sent.
            if (PlayList.ListForPlay != null)
            {
                try
				{
                	// An out-of-range CountVideo throws here, and the catch swallows it, so no
                	// report is logged or sent.
                	RequestAnswerCRM rac = new RequestAnswerCRM { type = type, startDate = ConvertToUnixTimestamp(startDate), endDate = ConvertToUnixTimestamp(endDate), mediaId = PlayList.ListForPlay[CountVideo].mediaId, campaignId = PlayList.ListForPlay[CountVideo].campaignId };
                	string stringReq = rac.Serialization(rac);
                    // The request is always written to the console, even when it is not sent
                    // because the CRM link is down.
                    Console.Write(stringReq + "\n");
                    Console.Write("CountVideo = "+ CountVideo + "\n");
                    if (FlagConnectCRM) { ServisCRM.Send(stringReq); }
				}
				catch { }
            }
        }

        /// <summary>
        /// Сохранение уникальных параметров для медиа.
        /// </summary>
        public struct MediaInfo
        {
            public DateTime StartDate;
            public string mediaID;
            public string compainID;
            public double len;
            public double count;
            public int position;
            public string MediaName;
        }

        /// <summary>
        /// Метод отправки статистических данных мультимедии.
        /// </summary>
        /// <param name="position">Позиция элемента в слписке вопроизведения.</param>
        public static void SendCRM_Analitic(int position)
        {
            // This is the fraction of the item length that must have played before a view is
            // reported.
            float count = 0.8f;

            // Both reporting and re-arming are skipped unless a playlist is loaded and
            // FlagGlobalSync is set.
            if (PlayList.ListForPlay != null && FlagGlobalSync)
            {
                try
                {
                    DateTime endDate;
                    // The reported end time is StartDate plus the smaller of the played and
                    // nominal lengths. For example, len 30 and count 35 gives StartDate + 30 s.
                    if (Analitic_Media.count > Analitic_Media.len)
                        endDate = Analitic_Media.StartDate.AddSeconds(Analitic_Media.len);
                    else
                        endDate = Analitic_Media.StartDate.AddSeconds(Analitic_Media.count);

                    RequestAnswerCRM rac = new RequestAnswerCRM { type = "mediaViewV2", startDate = ConvertToUnixTimestamp(Analitic_Media.StartDate), endDate = ConvertToUnixTimestamp(endDate), mediaId = Analitic_Media.mediaID, campaignId = Analitic_Media.compainID };

                    // A view is sent only if at least 80% was played, the length is positive, a
                    // campaign is known and the display is on. With len 30, a count of 24 or more
                    // qualifies and 23.9 does not.
                    if (Analitic_Media.count >= Analitic_Media.len * count && Analitic_Media.len > 0.00 && Analitic_Media.compainID != null && !Display.Display_OFF)
                    {
                        string stringReq = rac.Serialization(rac);

                        Console.Write(stringReq + "\n");
                        if (FlagConnectCRM) 
                            ServisCRM.Send(stringReq);
                    }
                }
                catch { }


                // This runs in its own try, so tracking of the new item starts even if building or
                // sending the previous report failed.
                try
                {
                    // The new item's start is stamped in UTC and its played counter starts at
                    // zero.
                    Analitic_Media.StartDate = DateTime.Now.ToUniversalTime();
                    Analitic_Media.mediaID = PlayList.ListForPlay[position].mediaId;
                    Analitic_Media.compainID = PlayList.ListForPlay[position].campaignId;
                    Analitic_Media.len = PlayList.ListForPlay[position].len;
                    Analitic_Media.count = 0.00;
                    Analitic_Media.position = position;
                    Analitic_Media.MediaName = PlayList.ListForPlay[position].Name;
                }
                catch { }
            }
        }

        /// <summary>
        /// Метод отправки сообщений об ошибках CRM.
        /// </summary>
        /// <param name="typeCRM">Тип сообщения(Error/Warning).</param>
        /// <param name="codeCRM">Код сообщения.</param>
        /// <param name="messageCRM">Текст сообщения.</param>
        /// <param name="valueCRM">Значение сообщения.</param>
        public static bool SendCRM_ErrorWarning(string typeCRM, int codeCRM, string messageCRM, string valueCRM)
        {
            DateTime date = DateTime.Now.ToUniversalTime();
            try
            {
                ErrorWarningCRM erw = new ErrorWarningCRM { type = typeCRM, date = ConvertToUnixTimestamp(date), code = codeCRM, text = messageCRM, value = valueCRM };
                string stringPsith = erw.Serialization(erw);
                // The result is true only when the link is up and ServisCRM.Send reports success.
                // It is false when disconnected, when the send fails or on any exception.
                if (FlagConnectCRM && ServisCRM.Send(stringPsith)) { return true; }
                return false;
            }
            catch { return false; }
        }

        /// <summary>
        /// Метод отправки ответа на входящее сообщение.
        /// </summary>
        /// <param name="AnswerPlayer">Текст ответа.</param>
        /// <param name="typeError">Тип ответа: True - Ошибка; False - Ответ.</param>
        static void SendToCoreAnswerPlayer(string AnswerPlayer, bool typeError)
        {
            // Code 3002 carries a normal answer and 3003 an error, both addressed with ListName.
            if (!typeError) Socket.SendSocketCommand(3002, ListName, AnswerPlayer);
            else Socket.SendSocketCommand(3003, ListName, AnswerPlayer);
        }
        /// <summary>
        /// Метод отправки ответа OK на входящее сообщение.
        /// </summary>
        /// <param name="AnswerPlayer">Текст ответа.</param>
        static void SendToCoreAnswerOK(string AnswerPlayer)
        {
            Socket.SendSocketCommand(3002, ListName, AnswerPlayer);
        }
        /// <summary>
        /// Метод отправки ответа ERROR на входящее сообщение.
        /// </summary>
        /// <param name="AnswerPlayer">Текст ответа.</param>
        static void SendToCoreAnswerError(string AnswerPlayer)
        {
            Socket.SendSocketCommand(3003, ListName, AnswerPlayer);
        }

        /// <summary>
        /// Метод получения свободного места на диске.
        /// </summary>
        /// <returns>Размер свободного места в байтах.</returns>
        static Int64 GetDiskFreeSpace()
        {
            string disk = "";
            // When windows_OR_linux is false, the root filesystem is used and the drive lookup is
            // skipped.
            if (!SettingLocal.windows_OR_linux)
            {
                disk = "/";
            }
            else
            {
                try
                {
                    // The drive is taken from the part of the media path before the first colon.
                    // For example, a path on drive "d" gives "d:\", which is upper-cased before it
                    // is compared with each drive name.
                    string[] patch = SettingLocal.FilePathForMedia.Split(':');
                    disk = patch.ToArray()[0] + ":\\";

                    DriveInfo[] dir = DriveInfo.GetDrives();
                    foreach (DriveInfo info in dir)
                    {
                        if (info.Name == disk.ToUpper() && info.IsReady)
                        {

                            // If no ready drive matches, the loop ends without returning, and the
                            // df parsing below runs as well.
                            return info.AvailableFreeSpace;
                        }
                    }
                }
                catch { return -1; }
            }



            try
            {
                string tempf = "/dev/shm/disksize";

                // The df output goes to a file under /dev/shm, which is read back after the
                // process exits.
                Process p1 = new Process { StartInfo = { FileName = "/bin/bash", Arguments = "-c \" /bin/df > " + tempf + " \"", UseShellExecute = false, RedirectStandardOutput = true } };
                p1.Start();
                p1.WaitForExit();

                Thread.Sleep(200);

                string[] result = File.ReadAllLines(tempf);
                foreach (string res in result)
                {
                    // Splitting on single spaces leaves empty entries for runs of padding, so the
                    // columns are counted by their non-empty fields.
                    string[] arr = res.Split(' ').ToArray();

                    // Only the line for SettingLocal.BLKDEV or /dev/root is parsed.
                    if (arr[0] == SettingLocal.BLKDEV || arr[0] == "/dev/root")
                    {
                        int k = 0;
                        // After the device name, the third non-empty field is taken. For
                        // "/dev/root 30000 10000 20000 34% /", k reaches 3 at "20000", and the
                        // result is 20000 × 1024 = 20480000 bytes, since df reports 1K blocks by
                        // default.
                        for (int i = 1; i < arr.Length; i++)
                        {
                            if (arr[i] != "") k++;
                            if (k == 3) //3 - это AVAILABLE
                            {
                                return Convert.ToInt64(arr[i]) * 1024;
                            }
                        }
                    }
                }
            }
            catch
            {
                // The result is -1 on any exception and -2 when no line matched, so callers can
                // tell these apart from a real byte count.
                return -1;
            }
            return -2;
        }

        static void OnReciveSync()
        {
        }

        /// <summary>
        /// Метод получения строкового представления режима работы программы.
        /// </summary>
        /// <returns>Текст с режимом работы программы.</returns>
        static string GetModeStr()
        {
            string s = "";
            // Modes missing from this switch, such as 6, which is set during FPGA writes, give an
            // empty string.
            switch (Mode)
            {
                case 3: s = "WifiHost"; break;
                case 4: s = "Registration"; break;
                case 5: s = "Error"; break;
                case 0: s = "CRM"; break;
            }
            return s;
        }


        /// <summary>
        /// Метод записи информации в модуль FPGA из локального файла.
        /// </summary>
        /// <param name="arg">Имя файла.</param>
        static void WriteXSVF(object arg)
        {
            // FlagUpdateXSVF stays set on the success path, because the device restarts
            // afterwards. Only a failed write clears it.
            FlagUpdateXSVF = true;
            Mode = 6;
            if (!Display.WriteFPGA_XSVF(SettingLocal.FilePathForFPGA, "test.xsvf"))
            {
                // On a write failure, code 3003 is queued in both message lists, the I2C error
                // flag is raised and the image file is kept.
                Mode = 5;
                MessageCRM.Add(3003);
                MessageErr.Add(3003);
                Display.ErrorI2C = true;
                FlagUpdateXSVF = false;
                return;
            }

            // DateUpdate is reset to 0 and saved before the image is removed and the controller
            // restarts.
            SettingLocal.DateUpdate = 0;
            SaveDateUpdate();
            // The file is made mutable with IMMUTABLE(false, …) before it is deleted, and then
            // Fsync is called.
            if (File.Exists(SettingLocal.FilePathForFPGA + "test.xsvf")) { IMMUTABLE(false, SettingLocal.FilePathForFPGA+"test.xsvf"); File.Delete(SettingLocal.FilePathForFPGA + "test.xsvf"); Fsync(); }
            // The two-second pause comes before rebootCTL.
            Thread.Sleep(2000);
            rebootCTL();
        }
        /// <summary>
        /// Метод записи информации в модуль FPGA из интернет ресурса.
        /// </summary>
        /// <param name="arg">Ссылка на ресурс.</param>
        static void DownloadXSVF(object arg)
        {
            FlagUpdateXSVF = true;

            string localURL = arg.ToString();
            // The file name is the last '/'-separated segment of the argument. For example,
            // "a/b/test.xsvf" gives "test.xsvf".
            string[] s = localURL.Split('/').ToArray();
            string filename = s[s.Length - 1];
            WebClient client = new WebClient();

            // Any earlier copy is made mutable and deleted before the download.
            if (File.Exists(SettingLocal.FilePathForFPGA + filename)) { IMMUTABLE(false, SettingLocal.FilePathForFPGA + filename); File.Delete(SettingLocal.FilePathForFPGA + filename); }
            try
            {
                if (File.Exists(SettingLocal.FilePathForFPGA + filename)) IMMUTABLE(false, SettingLocal.FilePathForFPGA + filename);
                client.DownloadFile(localURL, SettingLocal.FilePathForFPGA+filename);
                Fsync();
                // Only a file named test.xsvf is written to the FPGA. Other names are just stored,
                // and the OK answer, the DateUpdate reset and the restart below still follow.
                if (filename == "test.xsvf")
                {
                    Mode = 6;
                    SendToCoreAnswerOK("START_XSVF");
                    // A failed write returns from inside the try, so the catch's error answer is
                    // not sent a second time.
                    if (!Display.WriteFPGA_XSVF(SettingLocal.FilePathForFPGA, "test.xsvf"))
                    {
                        Mode = 5;
                        MessageCRM.Add(3003);
                        MessageErr.Add(3003);
                        Display.ErrorI2C = true;
                        SendToCoreAnswerError("UPDATE_XSVF");
                        FlagUpdateXSVF = false;
                        return;
                    }
                }
                if (File.Exists(SettingLocal.FilePathForFPGA + "test.xsvf")) { IMMUTABLE(false, SettingLocal.FilePathForFPGA + "test.xsvf"); File.Delete(SettingLocal.FilePathForFPGA + "test.xsvf"); Fsync(); }
                SendToCoreAnswerOK("UPDATE_XSVF");
                SettingLocal.DateUpdate = 0;
                SaveDateUpdate();
                rebootCTL();
            }
            catch
            {
                // A download failure, or any other exception in the try, sends an error answer and
                // clears FlagUpdateXSVF without restarting.
                SendToCoreAnswerError("UPDATE_XSVF");
                FlagUpdateXSVF = false;
            }
        }



        #endregion
    }
}
