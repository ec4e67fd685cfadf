/*
 * Handles FPGA image updates, operating-mode changes, disk cleanup of playlists and media, and the
 * periodic timers of MainClass. СheckUpdateFPGA picks a bitstream file from the FPGA folder,
 * darkens the display and programs the file, then prunes the folder; if programming fails it falls
 * back to the image named by the stored update number. ConfigSetMode and SetMode drive the shared
 * static state (Mode, ModeRegistration, Display, the timers, ServisCRM and the NTP client) for a
 * numeric mode, and SetMode also persists modes 0 and 1 to SettingLocal.xml. The mode methods only
 * toggle Enabled on timer fields, which the SetTimer methods create and wire to their handlers.
 * OnTimerSyncTimeEvent is a self-rescheduling tick that runs time sync, the low-memory restart
 * check and periodic reopening of the RS-485 port.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Timers;
using System.Data;
using System.Xml;


namespace CyvoLin
{
    partial class MainClass
    {
        /// <summary>
        /// Returns 0 when both the chosen file and the fallback fail to program, 1 when the chosen
        /// file is programmed, 2 when there is nothing to program, and 3 when only the fallback
        /// "&lt;DateUpdate&gt;.xsvf" is programmed.
        /// </summary>
        public static int СheckUpdateFPGA()
        {
            // The list holds bare file names whose extension is xsvf in any letter case, and it is
            // kept for the cleanup passes that run after programming.
            string[] extensions = { "xsvf" };
            String[] FileFPGANames = GetFileNamesExtensions(SettingLocal.FilePathForFPGA, extensions);
            string FileFpgaName = "";
            // The scan starts from the stored number, so only files numbered at or above it can be
            // selected, and the local copy rises as larger numbers are found. Example: with stored
            // 100 and files 50, 100 and 250, the scan picks 100, then replaces it with 250, and
            // DateUpdate ends at 250; 50 is never chosen.
            long DateUpdate = SettingLocal.DateUpdate;
            foreach (string f in FileFPGANames)
            {
                 FileInfo file = new FileInfo(SettingLocal.FilePathForFPGA + f);
                if (file.Length != 0)
                {
                    // Regular images are named by number. A non-empty test.xsvf is never selected,
                    // and testing.xsvf takes priority over numbered files.
                    if (f != "test.xsvf" && f != "testing.xsvf")
                    {
                        try
                        {
                            // The part before the first dot must parse as Int64. A name that does
                            // not parse throws, the empty catch swallows it, and the file cannot
                            // be chosen. Because the test is >=, a file whose number equals the
                            // stored one is programmed again.
                            long NameFile = Convert.ToInt64(f.Split('.').ToArray()[0]);
                            if (NameFile >= DateUpdate)
                            {
                                FileFpgaName = f;
                                DateUpdate = NameFile;
                            }
                        }
                        catch { }
                        continue;
                    }
                    // testing.xsvf overrides any earlier choice and ends the scan at once. Files
                    // after it in the listing are neither compared nor removed when empty, and
                    // DateUpdate keeps whatever value earlier numeric files raised it to.
                    if (f == "testing.xsvf")
                    {
                        FileFpgaName = f;
                        break;
                    }
                    continue;
                }
                // Zero-length files are deleted here, including test.xsvf and testing.xsvf.
                // Throughout this method, IMMUTABLE(false, path) is called on a file before it is
                // deleted, and Fsync follows the deletes.
                if (File.Exists(SettingLocal.FilePathForFPGA + f))
                {
                    IMMUTABLE(false, SettingLocal.FilePathForFPGA + f);
                    File.Delete(SettingLocal.FilePathForFPGA + f);
                    Fsync();
                }
            }
            if (FileFpgaName != "")
            {
                // The current mode is saved, and Mode is set to 6, which ConfigSetMode logs as
                // Update, for the duration of programming.
                byte CurrentMode = Mode;
                Mode = 6;
                byte R = Display.R;
                byte G = Display.G;
                byte B =Display.B;
                Display.ResetHDMI();
                // The fade takes about 1.2 s over 20 steps. Each step divides every channel by 1.5
                // with truncation, e.g. 255 → 170 → 113 → 75 → 50, so channels reach 0 well before
                // the last step; the explicit 0,0,0 afterwards covers any remainder.
                for (int i = 0; i < 20; i++)
                {
                    R = (byte)(R / 1.5);
                    G = (byte)(G / 1.5);
                    B = (byte)(B / 1.5);

                    Display.InitBrightnessDisplay2(R, G, B);
                    Thread.Sleep(60);
                }
                Display.InitBrightnessDisplay2(0, 0, 0);
                Thread.Sleep(10);
                // WriteFPGA_XSVF takes the folder and the file name separately. On success the
                // file is marked with IMMUTABLE(true, ...) and the raised DateUpdate becomes the
                // stored value, so later scans ignore lower numbers.
                if (Display.WriteFPGA_XSVF(SettingLocal.FilePathForFPGA, FileFpgaName))
                {
                    IMMUTABLE(true, SettingLocal.FilePathForFPGA + FileFpgaName);
                    Mode = CurrentMode;
                    SettingLocal.FlagAutoUpdateFPGA = false;
                    SettingLocal.DateUpdate = DateUpdate;
                    SaveFlagAutoUpdateFPGA();
                    SaveDateUpdate();
                    // VersionFPGA is re-read from the device after the new image loads; the
                    // fallback path below does not refresh it.
                    VersionFPGA = Display.ReadVersionFPGA();

                    // WriteKey result 0 or 2 logs an error and queues 3009 to both MessageCRM and
                    // MessageErr. Result 1 only logs success, and any other value does nothing.
                    switch (Display.WriteKey(SettingLocal.FilePathForSettings + "key"))
                    {
                        case 0:
                            Console.Write("*****FPGA = ERROR FILE!******\n");
                            MessageCRM.Add(3009);
                            MessageErr.Add(3009);
                            break;
                        case 1:
                            Console.Write("*****FPGA = OK!******\n");
                            break;
                        case 2:
                            MessageCRM.Add(3009);
                            MessageErr.Add(3009);
                            Console.Write("*****FPGA = ERROR DNA!******\n");
                            break;
                    } 

                    // After a numbered image, every listed file except test.xsvf and the
                    // programmed one is removed, and File.Exists skips names already deleted as
                    // empty. After testing.xsvf, only that file is removed, so it is programmed
                    // once and the numbered images stay.
                    if (FileFpgaName != "testing.xsvf")
                    {
                        foreach (string s in FileFPGANames)
                        {
                            if (s != "test.xsvf" && s != FileFpgaName)
                            {
                                if (File.Exists(SettingLocal.FilePathForFPGA + s))
                                {
                                    IMMUTABLE(false, SettingLocal.FilePathForFPGA + s);
                                    File.Delete(SettingLocal.FilePathForFPGA + s);
                                }
                            }
                        }
                        Fsync();
                    }
                    else
                    {
                        if (File.Exists(SettingLocal.FilePathForFPGA + FileFpgaName))
                        {
                            IMMUTABLE(false, SettingLocal.FilePathForFPGA + FileFpgaName);
                            File.Delete(SettingLocal.FilePathForFPGA + FileFpgaName);
                        }
                        Fsync();
                    }

                    return 1;
                } // Успешная загрузка из файла  с новым именем
                else
                {
                    // On the fallback path the chosen file is unmarked, and the image named by the
                    // stored (not the raised) DateUpdate is tried. Example: stored 100 and chosen
                    // 250 failing leads to "100.xsvf". SettingLocal.DateUpdate is left unchanged
                    // on this path.
                    IMMUTABLE(false, SettingLocal.FilePathForFPGA + FileFpgaName);
                    if (Display.WriteFPGA_XSVF(SettingLocal.FilePathForFPGA, SettingLocal.DateUpdate.ToString() + ".xsvf"))
                    {
                        IMMUTABLE(true, SettingLocal.FilePathForFPGA + SettingLocal.DateUpdate.ToString() + ".xsvf");
                        Mode = CurrentMode;
                        SettingLocal.FlagAutoUpdateFPGA = false;
                        SaveFlagAutoUpdateFPGA();
                        // The fallback reports the WriteKey result exactly as the main path does.
                        switch (Display.WriteKey(SettingLocal.FilePathForSettings + "key"))
                        {
                            case 0:
                                Console.Write("*****FPGA = ERROR FILE!******\n");
                                MessageCRM.Add(3009);
                                MessageErr.Add(3009);
                                break;
                            case 1:
                                Console.Write("*****FPGA = OK!******\n");
                                break;
                            case 2:
                                MessageCRM.Add(3009);
                                MessageErr.Add(3009);
                                Console.Write("*****FPGA = ERROR DNA!******\n");
                                break;
                        } 

                        // Cleanup keeps test.xsvf and the fallback file. The file that failed is
                        // therefore deleted in either branch, unless its name equals the fallback
                        // name itself.
                        if (FileFpgaName != "testing.xsvf")
                        {
                            foreach (string s in FileFPGANames)
                            {
                                if (s != "test.xsvf" && s != SettingLocal.DateUpdate.ToString() + ".xsvf")
                                {
                                    if (File.Exists(SettingLocal.FilePathForFPGA + s))
                                    {
                                        IMMUTABLE(false, SettingLocal.FilePathForFPGA + s);
                                        File.Delete(SettingLocal.FilePathForFPGA + s);
                                    }
                                }
                            }
                            Fsync();
                        }
                        else
                        {
                            if (File.Exists(SettingLocal.FilePathForFPGA + FileFpgaName))
                            {
                                IMMUTABLE(false, SettingLocal.FilePathForFPGA + FileFpgaName);
                                File.Delete(SettingLocal.FilePathForFPGA + FileFpgaName);
                            }
                            Fsync();
                        }
                        return 3;
                    } // И следующая с именем по дате.
                    else
                    {
                        // When both attempts fail, the fallback file is unmarked and 0 is
                        // returned; Mode is not restored from CurrentMode on this path and stays
                        // 6.
                        IMMUTABLE(false, SettingLocal.FilePathForFPGA + SettingLocal.DateUpdate.ToString() + ".xsvf");
                        return 0;
                    }
                }
            }
            else
            {
                // 2 means no file qualified, and Mode and the display are left untouched.
                return 2;
            }
        }

        /// <summary>
        /// Files are filtered by the text after the last dot, lowercased, so "A.XSVF" matches
        /// "xsvf". The full paths from Directory.GetFiles are then replaced in place by bare names.
        /// Callers join these names to their folder path by plain concatenation, so that path has
        /// to end with a separator.
        /// </summary>
        private static string[] GetFileNamesExtensions(string FilePath, string[] extensions)
        {

            string[] Files = Directory.GetFiles(FilePath, "*.*").Where(f => extensions.Contains(f.Split('.').
                    Last().ToLower())).ToArray();
            int n = 0;
            foreach (string s in Files)
            {
                Files[n] = Path.GetFileName(Files[n]);
                n++;
            }
            return Files;
        }

        /// <summary>
        /// This works like GetFileNamesExtensions without the extension filter: it returns every
        /// file in FilePath as a bare name.
        /// </summary>
        private static string[] GetFileNames(string FilePath)
        {

            string[] Files = Directory.GetFiles(FilePath);
            int n = 0;
            foreach (string s in Files)
            {
                Files[n] = Path.GetFileName(Files[n]);
                n++;
            }
            return Files;
        }


        /// <summary>
        /// The method clears FlagStartCRM, then polls every 200 ms, up to 50 times (about 10 s),
        /// for another thread to set it. It returns early once the flag is set and sets the flag
        /// itself on timeout, so the flag is true whenever this method returns.
        /// </summary>
        private static void WaitCRM()
        {
            int time = 50;
            FlagStartCRM = false;
            while (time > 0)
            {
                Thread.Sleep(200);
                if (!FlagStartCRM)
                {
                    time--;
                }
                else
                {
                    FlagStartCRM = true;
                    break;
                }
            }
            if (!FlagStartCRM) { FlagStartCRM = true; }
        }



        /// <summary>
        /// Applies mode md to the timers, display, NTP client, player and service socket without
        /// comparing it with the current Mode, and returns false only for a value outside 0–8.
        /// Every branch that creates ServisCRM subscribes OnReceiveServisCRM before Connect and
        /// then calls StartCRM.
        /// </summary>
        private static bool ConfigSetMode(int md)
        {
            switch (md)
            {
                case 4:
                    // Cases 4, 3, 0 and 7 share this rule: with no RS-485 link the NTP client is
                    // turned on. With a link, the client is turned off only when RS232.FlagNTP_CRM
                    // is set; otherwise its state is left as is.
                    if (!RS232.Flag485Connect)
                    {
                        Network_NTP_Client_ON(); 
                    }
                    else
                    {
                        if (RS232.FlagNTP_CRM) { Network_NTP_Client_OFF(); }
                    }
                    Console.WriteLine("Device Mode = Registration");
                    // Registration stops playback and starts ModeRegistration at 0, which becomes
                    // 1 only if the service socket below is brought up.
                    Socket.FlagSleep = true;
                    if (Display.FlagVLC)
                    {
                        PlayList.ActivMedia = "0";
                        VLC.Send("stop");
                    }
                    ModeRegistration = 0;
                    if (!FlagWall)
                    {
                        // The service socket opens only on a non-wall device that is already
                        // activated or has a file named Config.NameDev in the settings folder.
                        // Otherwise ModeRegistration stays 0 and no ServisCRM is created.
                        if (FlagActivationCRM || File.Exists(SettingLocal.FilePathForSettings + Config.NameDev))
                        {

                            // An empty ClientID skips re-activation, but the socket setup still
                            // continues.
                            if (SettingLocal.ClientID != "")
                            { 
                                FlagActivationCRM = true;
                                SetActivationCRM();
                            }
                            MessageCRM.Add(3004);
                            MessageErr.Add(3004);
                            if (Display.WIFI_HOST())
                            {
                                Console.WriteLine("Device Mode = WifiHost"); 
                                MessageCRM.Add(4006);
                            }
                            Socket.FlagSleep = false;
                            ServisCRM = new Socket_LIB(SettingLocal.PortServis); //создаем

                            ServisCRM.OnRecive += OnReceiveServisCRM;
                            ServisCRM.Connect("");
                            StartCRM(); 
                            ModeRegistration = 1; // Регистрация пройдена
                        }
                    }

                    // The display is reset and left at dim blue 0,0,16, with TimerTestMode and
                    // blinking on, whether or not registration passed.
                    Display.ResetHDMI();
                    Display.InitBrightnessDisplay2(0, 0, 16);
                    Display.СircleOFF();
                    TimerTestMode.Enabled = true;
                    Display.BlinkOn();
                    break;

                // WifiHost: unlike modes 0, 1 and 7, this branch enables neither TimerCheckLicense
                // nor TimerSync.
                case 3:
                    if (!RS232.Flag485Connect)
                    {
                        Network_NTP_Client_ON();
                    }
                    else
                    {
                        if (RS232.FlagNTP_CRM) { Network_NTP_Client_OFF(); }
                    }
                    Console.WriteLine("Device Mode = WifiHost");
                    TimerRC.Enabled = true;
                    ModeRegistration = 3;
                    TimerTestMode.Enabled = false;
                    // In modes 3, 0, 7 and 1, a DisplayInit failure switches to error handling:
                    // ModeRegistration 2, Mode 5, code 3005 queued and the error playlist set. The
                    // service socket below is still opened, and ModeRegistration stays 3 on
                    // success.
                    if (!Display.DisplayInit(Display.R, Display.G, Display.B))
                    {
                        ModeRegistration = 2;
                        MessageCRM.Add(3005);
                        MessageErr.Add(3005);
                        Mode = 5;
                        ErrorSetPlaylist();
                        FlagLoadMode = true;
                    }
                    else
                    {
                        if (Display.FlagVLC)
                        { PlayerSetPlaylist(); }
                        FlagLoadMode = true;
                    }

                    MessageCRM.Add(4006);
                    ServisCRM = new Socket_LIB(SettingLocal.PortServis); //создаем
                    ServisCRM.OnRecive += OnReceiveServisCRM;
                    ServisCRM.Connect("");
                    StartCRM();
                    if (Display.FlagVLC) { Display.СircleOFF(); }



                    break;

                // Error mode enables TimerErrorMode (10 s) and sets the error playlist even when
                // DisplayInit succeeds; only the 3005 message depends on the init result.
                case 5:
                    Console.WriteLine("Device Mode = Error");
                    TimerRC.Enabled = true;
                    TimerTestMode.Enabled = false;
                    TimerErrorMode.Enabled = true;
                    ModeRegistration = 2;
                    if (!Display.DisplayInit(Display.R, Display.G, Display.B))
                    {
                        MessageCRM.Add(3005);
                        MessageErr.Add(3005);
                    }
                    ErrorSetPlaylist();
                    FlagLoadMode = true;
                    ServisCRM = new Socket_LIB(SettingLocal.PortServis); //создаем
                    ServisCRM.OnRecive += OnReceiveServisCRM;
                    ServisCRM.Connect("");
                    StartCRM();
                    if (Display.FlagVLC) { Display.СircleOFF(); }
                    Display.BlinkOn();
                    break;

                // In CRM mode the CRM playlist is set only when VLC is in use, while FlagLoadMode
                // is set on both paths.
                case 0:
                    if (!RS232.Flag485Connect)
                    {
                        Network_NTP_Client_ON();
                    }
                    else
                    {
                        if (RS232.FlagNTP_CRM) { Network_NTP_Client_OFF(); }
                    }
                    Console.WriteLine("Device Mode = CRM"); 
                    TimerCheckLicense.Enabled = true;
                    TimerRC.Enabled = true;
                    TimerTestMode.Enabled = false;
                    ModeRegistration = 3;
                    if (!Display.DisplayInit(Display.R, Display.G, Display.B))
                    {
                        ModeRegistration = 2;
                        MessageCRM.Add(3005);
                        MessageErr.Add(3005);
                        Mode = 5;
                        ErrorSetPlaylist();
                        FlagLoadMode = true;
                    }
                    else
                    {
                        if (Display.FlagVLC)
                        {
                            CRMSetPlaylist();
                        }
                        FlagLoadMode = true;
                    }
                    ServisCRM = new Socket_LIB(SettingLocal.PortServis); //создаем
                    ServisCRM.OnRecive += OnReceiveServisCRM;
                    ServisCRM.Connect("");
                    StartCRM();
                    if (Display.FlagVLC) { Display.СircleOFF(); }
                    TimerSync.Enabled = true;
                    break;

                case 7:
                    if (!RS232.Flag485Connect)
                    {
                        Network_NTP_Client_ON();
                    }
                    else
                    {
                        if (RS232.FlagNTP_CRM) { Network_NTP_Client_OFF(); }
                    }
                    Console.WriteLine("Device Mode = Licence Error");
                    TimerCheckLicense.Enabled = true;
                    TimerRC.Enabled = true;
                    TimerTestMode.Enabled = false;
                    ModeRegistration = 3;
                    // Licence error: on a non-wall device, a successful WIFI_HOST sets
                    // FlagSkipGlobalSync and clears FlagGlobalSync before the display is
                    // initialised.
                    if (!FlagWall)
                    {
                        if (Display.WIFI_HOST())
                        {
                            FlagSkipGlobalSync = true;
                            FlagGlobalSync = false;
                            MessageCRM.Add(4006); 
                        }
                    }

                    if (!Display.DisplayInit(Display.R, Display.G, Display.B))
                    {
                        Mode = 5;
                        ModeRegistration = 2;
                        MessageCRM.Add(3005);
                        MessageErr.Add(3005);
                        ErrorSetPlaylist();
                        FlagLoadMode = true;
                    }
                    else
                    {
                        if (Display.FlagVLC)
                        {
                            ErrorLicenceSetPlaylist();
                        }
                        FlagLoadMode = true;
                    }
                    ServisCRM = new Socket_LIB(SettingLocal.PortServis); //создаем
                    ServisCRM.OnRecive += OnReceiveServisCRM;
                    ServisCRM.Connect("");
                    StartCRM();
                    if (Display.FlagVLC) { Display.СircleOFF(); }
                    TimerSync.Enabled = true;
                    break;

                case 1:
                    #region Player
                    // Player mode turns the NTP client off unconditionally instead of applying the
                    // RS-485 test used by the other modes.
                    Network_NTP_Client_OFF(); 
                    Console.WriteLine("Device Mode = Player");
                    TimerCheckLicense.Enabled = true;
                    TimerRC.Enabled = true;
                    TimerTestMode.Enabled = false;
                    ModeRegistration = 3;
                    if (!Display.DisplayInit(Display.R, Display.G, Display.B))
                    {
                        Mode = 5;
                        ModeRegistration = 2;
                        MessageCRM.Add(3005);
                        MessageErr.Add(3005);
                        ErrorSetPlaylist();
                        FlagLoadMode = true;
                    }
                    else
                    {
                        if (Display.FlagVLC)
                        {
                            PlayerSetPlaylist();
                        }
                        FlagLoadMode = true;
                    }
                    ServisCRM = new Socket_LIB(SettingLocal.PortServis); //создаем
                    ServisCRM.OnRecive += OnReceiveServisCRM;
                    ServisCRM.Connect("");
                    StartCRM();
                    if (Display.FlagVLC) { Display.СircleOFF(); }

                    TimerSync.Enabled = true;
                    break;
                #endregion

                // Diagnostic repeats the steps of SetMode case 2, but without its
                // I2C_Display.WriteFPGA check or its try/catch.
                case 2:
                    Mode = 2;
                    PlayList.ActivMedia = "0";
                    VLC.Send("stop");
                    VLC.Send("clear");
                    Console.WriteLine("Device Mode = Diagnostic");
                    Display.SetDiagnostic();
                    Display.InitBrightnessDisplay2(0, 0, 16);
                    Display.СircleOFF();
                    Display.Led_Hol_ON();
                    TimerTestMode.Enabled = true;
                    Display.BlinkOn();
                    break;
                      
                // Game (8) and Update (6) only log the mode, and they still make the method return
                // true.
                case 8:
                    Console.WriteLine("Device Mode = Game");
                    break;

                case 6:
                    Console.WriteLine("Device Mode = Update");
                    break;

                default:
                    return false;
            }
            return true;

        }


        #region CleanDisk
        /// <summary>
        /// Cleanup runs in two passes. First, each playlist that names a media file missing from
        /// the media folder is deleted. Then the playlist folder is re-read, and each media file
        /// named by no remaining playlist is deleted. Example: playlist A lists x and y, and the
        /// folder holds x and z, so A is deleted and then both x and z are unreferenced and
        /// deleted.
        /// </summary>
        private static void CleanDiskMediaPlaylist()
        {
            string[] FilePlaylists = GetFileNames(Socket.FilePathForPlaylist);
            string[] FileMedias = GetFileNames(Socket.FilePathForMedia);

            foreach (string pl in FilePlaylists)
            {
                // Entry names are compared with bare media file names as exact, case-sensitive
                // strings. The break stops at the first missing entry, because the playlist only
                // needs deleting once.
                PlayList.ListPlay[] PlayList1 = PlayList.GetPlaylist(Socket.FilePathForPlaylist + pl, Socket.FilePathForMedia, false);
                for (int j = 0; j < PlayList1.Length; j++)
                {
                    bool FlagDell = true;
                    foreach (string m in FileMedias)
                    {
                        if (PlayList1[j].Name == m)
                        {
                            FlagDell = false;
                            break;
                        }
                    }
                    if (FlagDell)
                    {
                        PlayList.DellPlayList(pl, Socket.FilePathForPlaylist);
                        break;
                    }
                }
            }
            Array.Clear(FilePlaylists, 0, FilePlaylists.Length);
            // Re-reading the folder stops deleted playlists from keeping their media. Each media
            // file re-parses every playlist, so the work grows with the media count times the
            // playlist count.
            FilePlaylists = GetFileNames(Socket.FilePathForPlaylist);
            foreach (string m in FileMedias)
            {
                bool FlagDell = true;
                foreach (string pl in FilePlaylists)
                {
                    PlayList.ListPlay[] PlayList1 = PlayList.GetPlaylist(Socket.FilePathForPlaylist + pl, Socket.FilePathForMedia, false);
                    for (int j = 0; j < PlayList1.Length; j++)
                    {
                        if (m == PlayList1[j].Name)
                        {
                            FlagDell = false;
                            break;
                        }
                    }
                }
                if (FlagDell)
                {
                    File.Delete(Socket.FilePathForMedia + m);
                }
            }
            // Fsync runs once, after all playlist and media deletions.
            Fsync();

        }


        /// <summary>
        /// Works only in Player mode (1). It removes orphans first; then, while free space is below
        /// SettingLocal.DiskFreeSpaceThreshold, it deletes the least recently accessed playlist and
        /// removes orphans again, which takes that playlist's media with it. The outcome is
        /// reported through SendToCoreAnswerOK or SendToCoreAnswerError.
        /// </summary>
        static private void cleanDiskSpaceToThreshold()
        {
            if (Mode == 1)
            {
                try
                {
                    CleanDiskMediaPlaylist();
                    long FreeSpace = GetDiskFreeSpace();
                    while ((FreeSpace) < SettingLocal.DiskFreeSpaceThreshold)
                    {
                        string[] FilePlaylists = GetFileNames(Socket.FilePathForPlaylist);
                        DateTime Access_Time;
                        int n = 0, x = 0;
                        // The search starts from the first playlist, and only a strictly earlier
                        // LastAccessTime replaces it, so ties keep the earlier listing position.
                        // If the folder is empty while space is still short, FilePlaylists[0]
                        // throws and the catch sends the error reply.
                        FileInfo FP = new FileInfo(Socket.FilePathForPlaylist + FilePlaylists[0]);
                        Access_Time = FP.LastAccessTime;
                        foreach (string pl in FilePlaylists)
                        {
                            FP = new FileInfo(Socket.FilePathForPlaylist + pl);
                            if (DateTime.Compare(Access_Time, FP.LastAccessTime) > 0)
                            { Access_Time = FP.LastAccessTime; x = n; }
                            n++;
                        }
                        PlayList.DellPlayList(FilePlaylists[x], Socket.FilePathForPlaylist);
                        CleanDiskMediaPlaylist();
                        FreeSpace = GetDiskFreeSpace();

                    }
                    SendToCoreAnswerOK("Clean OK");
                }
                catch (Exception e)
                {
                    SendToCoreAnswerError("Error clean DiskSpace To Threshold");
                }
            }
            else
            {
                SendToCoreAnswerError("Error Mode");
            }
        }
        #endregion //CleanDisk

        #region Timer

        /// <summary>
        /// Each SetTimer method creates a System.Timers.Timer with its interval in ms and AutoReset
        /// on, so the timer repeats until Enabled is cleared, and its handlers run on thread-pool
        /// threads. This one fires every 0.5 s and starts disabled; OnTimerSyncTimeEvent enables it
        /// on wall devices using RS-485 algorithm 0.
        /// </summary>
        private static void SetTimerWallSetTime()
        {
            TimerWallSet_Time = new System.Timers.Timer(500); // 1 мин в 60000 мс
            TimerWallSet_Time.Elapsed += OnTimerWallSet_TimeEvent;
            TimerWallSet_Time.AutoReset = true; TimerWallSet_Time.Enabled = false;
        }

        /// <summary>
        /// This timer fires every 1 s and, unlike most timers here, starts enabled at once.
        /// </summary>
        private static void VLCSENDSetTime()
        {
            VLCSENDSet_Time = new System.Timers.Timer(1000); // 1 мин в 60000 мс
            VLCSENDSet_Time.Elapsed += OnTimerVLCSENDSet_TimeEvent;
            VLCSENDSet_Time.AutoReset = true; VLCSENDSet_Time.Enabled = true;
        }

        /// <summary>
        /// This timer fires every 10 s and is started by ConfigSetMode case 5.
        /// </summary>
        private static void SetTimerErrorMode()
        {
            TimerErrorMode = new System.Timers.Timer(10000); // 1 мин в 60000 мс
            TimerErrorMode.Elapsed += OnTimerErrorModeEvent;
            TimerErrorMode.AutoReset = true; TimerErrorMode.Enabled = false;
        }

        /// <summary>
        /// This timer fires every 60 s. SetMode enables it for modes 0, 1 and 3, and ConfigSetMode
        /// for modes 0, 1 and 7.
        /// </summary>
        private static void SetTimerCheckLicense()
        {
            TimerCheckLicense = new System.Timers.Timer(60000); // 1 мин в 60000 мс
            TimerCheckLicense.Elapsed += OnTimerCheckLicenseEvent;
            TimerCheckLicense.AutoReset = true; TimerCheckLicense.Enabled = false;
        }

        /// <summary>
        /// This timer fires every 3 s; it is on in Registration and Diagnostic and turned off by
        /// the other modes.
        /// </summary>
        private static void SetTimerTestMode()
        {
            TimerTestMode = new System.Timers.Timer(3000); // 1 мин в 60000 мс
            TimerTestMode.Elapsed += OnTimerTestModeEvent;
            TimerTestMode.AutoReset = true; TimerTestMode.Enabled = false;
        }

        /// <summary>
        /// This timer fires every 5 s. CheckTemp_Brightness receives the interval in whole seconds
        /// (5000 / 1000 = 5), so a changed interval reaches it only if set before this line.
        /// </summary>
        private static void SetTimerRC()  //Проверка READY_CRM
        {
            TimerRC = new System.Timers.Timer(5000); // 1 мин в 60000 мс
            TimerRC.Elapsed += OnTimedRCEvent;
            TimerRC.AutoReset = true; TimerRC.Enabled = false;
            CheckTemp_Brightness = new FiltrRGB_Brightness((int)(TimerRC.Interval / 1000), PathSettings);
        }

        /// <summary>
        /// This timer fires every 20 s; SetMode turns it off for Player and WifiHost.
        /// </summary>
        private static void SetTimerPlaylistCRM()
        {
            TimerPlaylistCRM = new System.Timers.Timer(20000); // 1 мин в 60000 мс
            TimerPlaylistCRM.Elapsed += OnTimerPlaylistCRMEvent;
            TimerPlaylistCRM.AutoReset = true; TimerPlaylistCRM.Enabled = false;
        }

        /// <summary>
        /// This timer fires every 0.5 s and starts disabled.
        /// </summary>
        private static void SetTimerStatisticCRM()
        {
            TimerStatisticCRM = new System.Timers.Timer(500); // 1 сек в 1000 мс
            TimerStatisticCRM.Elapsed += OnTimerStatisticCRMEvent;
            TimerStatisticCRM.AutoReset = true; TimerStatisticCRM.Enabled = false;
        }

        /// <summary>
        /// This timer also fires every 0.5 s and starts disabled.
        /// </summary>
        private static void SetTimerMonitorCRM()
        {
            TimerMonitorCRM = new System.Timers.Timer(500); // 1 сек в 1000 мс
            TimerMonitorCRM.Elapsed += OnTimerMonitorCRMEvent;
            TimerMonitorCRM.AutoReset = true; TimerMonitorCRM.Enabled = false;
        }

        /// <summary>
        /// This timer fires every 10 ms, and ConfigSetMode enables it for modes 0, 1 and 7.
        /// AutoReset does not wait for a handler to finish, so a handler that runs longer than 10
        /// ms can overlap the next Elapsed.
        /// </summary>
        private static void SetTimerSync()
        {
            TimerSync = new System.Timers.Timer(10); // 10 мс 
            TimerSync.Elapsed += OnTimerSyncEvent;
            TimerSync.AutoReset = true; TimerSync.Enabled = false;
        }

        /// <summary>
        /// The first tick comes after a random 1000–4999 ms, since Random.Next excludes its upper
        /// bound, and the timer starts enabled. OnTimerSyncTimeEvent replaces the interval on every
        /// tick.
        /// </summary>
        private static void SetTimerSyncTime()
        {
            TimerSyncTime = new System.Timers.Timer(new Random().Next(1000, 5000));
            TimerSyncTime.Elapsed += OnTimerSyncTimeEvent;
            TimerSyncTime.AutoReset = true; TimerSyncTime.Enabled = true;
        }

        #endregion

        #region Mode
        /// <summary>
        /// Does nothing and returns true when md equals Mode. Otherwise it handles 0 (CRM), 1
        /// (Player), 3 (WifiHost) and 2 (Diagnostic); any other value returns false, after the
        /// playlist name has already been refreshed. Only modes 0 and 1 end with a CRM log entry
        /// and a write of Mode to SettingLocal.xml.
        /// </summary>
        public static bool SetMode(byte md)
        {
            if (md != Mode)
            {
                SettingLocal.PlaylistName = SettingLocal.GetPlaylistName();
                switch (md)
                {
                    case 0: //CRM
                        // CRM, Player and WifiHost share these steps: DNA reset, test timer off,
                        // licence timer on, Mode set, Led_Hol_OFF, and brightness restored from
                        // the saved SettingLocal R, G, B. They differ in TimerSyncTime (off only
                        // for CRM), TimerPlaylistCRM (left alone by CRM) and the NTP client.
                        TimerSyncTime.Enabled = false;
                        Display.ResetDNA();
                        TimerTestMode.Enabled = false;
                        TimerCheckLicense.Enabled = true;
                        Mode = 0;
                        Display.Led_Hol_OFF();
                        Display.R = SettingLocal.R;
                        Display.G = SettingLocal.G;
                        Display.B = SettingLocal.B;
                        Display.InitBrightnessDisplay2(Display.R, Display.G, Display.B);

                        if (!RS232.Flag485Connect)
                        {
                            Network_NTP_Client_ON(); 
                        }
                        else
                        {
                            if (RS232.FlagNTP_CRM) { Network_NTP_Client_OFF(); }
                        }
                        Console.WriteLine("Device Mode = CRM");
                        // VLC is killed in CRM and Player only when FlagSDCard is false, but in
                        // WifiHost whenever VLC is in use. The new playlist is set here only when
                        // SettingLocal.windows_OR_linux is true.
                        if (!FlagSDCard && Display.FlagVLC)
                        {
                            Display.BlinkOff();
                            BIN_BASH("killall vlc");
                        }
                        if (SettingLocal.windows_OR_linux)
                        {
                            CRMSetPlaylist();
                        }
                        break;
                    case 1: //Player
                        TimerSyncTime.Enabled = true;
                        Display.ResetDNA();
                        TimerTestMode.Enabled = false;
                        TimerCheckLicense.Enabled = true;
                        TimerPlaylistCRM.Enabled = false;
                        Mode = 1;
                        Display.Led_Hol_OFF();
                        Display.R = SettingLocal.R;
                        Display.G = SettingLocal.G;
                        Display.B = SettingLocal.B;
                        Display.InitBrightnessDisplay2(Display.R, Display.G, Display.B);
                        Network_NTP_Client_OFF(); 
                        Console.WriteLine("Device Mode = Player");
                        if (!FlagSDCard && Display.FlagVLC)
                        {
                            Display.BlinkOff();
                            BIN_BASH("killall vlc");
                        }
                        if (SettingLocal.windows_OR_linux)
                        {
                            PlayerSetPlaylist();
                        }
                        break;
                    case 3: //Wifi HOST
                        TimerSyncTime.Enabled = true;
                        Display.ResetDNA();
                        TimerTestMode.Enabled = false;
                        TimerCheckLicense.Enabled = true;
                        TimerPlaylistCRM.Enabled = false;
                        Mode = 3;
                        Display.Led_Hol_OFF();
                        Display.R = SettingLocal.R;
                        Display.G = SettingLocal.G;
                        Display.B = SettingLocal.B;
                        Display.InitBrightnessDisplay2(Display.R, Display.G, Display.B);

                        Network_NTP_Client_OFF(); 
                        Console.WriteLine("Device Mode = WifiHost");
                        if (Display.FlagVLC)
                        {
                            Display.BlinkOff();
                            BIN_BASH("killall vlc");
                        }
                        if (SettingLocal.windows_OR_linux)
                        {
                            PlayerSetPlaylist();
                        }
                        break;
                    case 2: //Diagnostic
                        // Diagnostic is refused with false while I2C_Display.WriteFPGA is set. An
                        // exception during setup is only logged: Mode may already be 2, and the
                        // method still returns true.
                        if (!I2C_Display.WriteFPGA)
                        {
                            try
                            {
                                Mode = 2;
                                PlayList.ActivMedia = "0";
                                VLC.Send("stop");
                                VLC.Send("clear");
                                Console.WriteLine("Device Mode = Diagnostic");
                                Display.SetDiagnostic();
                                Display.InitBrightnessDisplay2(0, 0, 16);
                                Display.СircleOFF();
                                Display.Led_Hol_ON();
                                TimerTestMode.Enabled = true;
                                Display.BlinkOn();
                            } catch { Console.WriteLine("ERROR Set Device Mode = Diagnostic"); }
                        }
                        else
                        {
                            return false;
                        }
                        break;
                    default:
                        return false;
                }
                // Mode now holds the new mode, so Diagnostic (2) and WifiHost (3) are never
                // persisted here.
                if ((Mode == 1) || (Mode == 0))
                {
                    SendCRM_ErrorWarning("log", CODE_CRM.OPERATION_MODE_UPDATED, "OPERATION_MODE_UPDATED", Mode.ToString());

                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(SettingLocal.FilePathForSettingLocal + "SettingLocal.xml");
                        // Only direct children of the document root named "Mode" are changed. Any
                        // failure to load or save is swallowed and leaves SettingLocal.ModeFile
                        // unchanged.
                        foreach (XmlNode xnode in doc.DocumentElement)
                        {
                            if (xnode.Name == "Mode")
                            {
                                xnode.InnerText = Convert.ToString(Mode);
                            }
                        }
                        SettingLocal.SaveSetting(doc);
                        SettingLocal.ModeFile = Mode;
                    }
                    catch{}
                }
            }
            return true;
        }
        #endregion

        #region TimerSyncTime

        /// <summary>
        /// The timer reschedules itself on every tick: 10–30 s while FlagSyncEvent is false, and
        /// 30–150 s after the last SyncTime returned true. The new Interval replaces the startup
        /// value set by SetTimerSyncTime.
        /// </summary>
        static private void OnTimerSyncTimeEvent(Object source, ElapsedEventArgs e)
        {
            Random rnd = new Random();
            int delay;
            if (!FlagSyncEvent)
            {
                delay = rnd.Next(10000, 30000);
            }
            else
            {
                delay = rnd.Next(30000, 150000);
            }
            TimerSyncTime.Interval = delay;
            // The low-memory check runs on a thread-pool task after a 10 ms sleep, so it does not
            // hold up this tick.
            Task.Run(() => { ClearRAM_MEMORY(10); });
            try
            {  
                // Sync is tried only while TimeSyncClient is not busy. A wall device syncs when
                // RS232.FlagNTP_CRM is clear; any other device syncs only in Player mode (1), and
                // only when SetTime485_OK is not set.
                if ((!TimeSyncClient.FlagBuzyNTP))
                {
                        if (FlagWall)
                        {
                            if (!RS232.FlagNTP_CRM)
                            {
                                FlagSyncEvent = SyncClient.SyncTime();
                            }
                        }
                        else
                        {
                            if ((Mode == 1) && (!SetTime485_OK))
                            { 
                            FlagSyncEvent = SyncClient.SyncTime();
                            }
                        }
                } 
            }
            catch {  }

            // A full garbage collection and finalizer wait run on every tick, with errors ignored.
            try { GC.Collect();
                  GC.WaitForPendingFinalizers();
            }
            catch { }
            
            // SetTime485_OK is consumed once per tick. If it is set, it blocked this tick's sync
            // and is now cleared; if it is not set, TimeSyncClient.SetTime485 is cleared instead.
            if (!SetTime485_OK)
            { TimeSyncClient.SetTime485 = false;}
            else { SetTime485_OK = false; }
            // Non-wall devices rebuild the serial port every 60 ticks, roughly every 10 to 150
            // minutes at 10–150 s per tick. Algorithms 0 and 2 use RS485_1 and 5 uses RS485_2; 1,
            // 3 and 4 use RS485_2 and send NameDev485 when no RS-485 link is up. Any other value
            // reopens the existing closed object, and errors only log the port and device name.
            TimeResetUART++;
            if (!FlagWall)
            {
                if (TimeResetUART >= 60)
                {
                    try {
                        TimeResetUART = 0;
                        RS232Port.Close();
                        switch (SettingLocal.RS485_Algoruthm)
                        {
                            case (byte)0:
                            case (byte)2:
                                RS232Port = new RS485_1(FlagWall, NameDev485, SettingLocal.PortName, SettingLocal.BaudRate);
                                break;
                            case (byte)5:
                                RS232Port = new RS485_2(FlagWall, NameDev485, SettingLocal.PortName, SettingLocal.BaudRate);
                                break;
                            case (byte)1:
                            case (byte)3:
                            case (byte)4:
                                RS232Port = new RS485_2(FlagWall, NameDev485, SettingLocal.PortName, SettingLocal.BaudRate);
                                if (!RS232.Flag485Connect){ RS232Port.Eragon_SEND_Name(NameDev485); }
                                break;
                        }
                       
                        RS232Port.Open();
                    } catch { Console.WriteLine("Error open COM = " + SettingLocal.PortName + " DeviceName = " + NameDev485); }
                }
            }

           
            // On wall devices with FlagNTP_CRM, a reachable NTP client sets FlagNTPSync and starts
            // the algorithm's time setting at once; otherwise this happens on every second failed
            // check, when the counter reaches 2 and resets. Algorithms 2 and 5 do nothing further,
            // 0 enables TimerWallSet_Time, and 1, 3 and 4 start the 485 worker or, if it runs, set
            // its FlagSync.
            if (RS232.FlagNTP_CRM && FlagWall) //Синхронизация с Пультом если нет связи с CRM
            {
                
                if (Check_NetworkNTPClien()) //Синхронизация с CRM
                {
                    TimeSyncClient.FlagNTPSync = true;
                    switch (SettingLocal.RS485_Algoruthm)
                    {
                        case (byte)2:
                        case (byte)5:
                            break;
                        case (byte)0:
                            if (!TimerWallSet_Time.Enabled) // Запускаем таймер Преднастройки установки времени обработка ошибок соединения 
                            {
                                TimerWallSet_Time.Enabled = true;
                            }
                            break;
                        case (byte)1:
                        case (byte)3:
                        case (byte)4:
                            if (!ThreadWorker485.FlagWorker485)
                            {
                                ThreadWorker485.Worker485Start(true);
                            }
                            else
                            {
                                ThreadWorker485.FlagSync = true;

                            }
                            break;
                    }
                }
                else
                {
                    TimeSyncClient.CountSyncEvent++;
                    if (TimeSyncClient.CountSyncEvent >= 2)
                    {
                        TimeSyncClient.CountSyncEvent = 0; 
                        Console.WriteLine("Check Network NTP client NO");
                        TimeSyncClient.FlagNTPSync = true;
                        switch (SettingLocal.RS485_Algoruthm)
                        {
                            case (byte)2:
                            case (byte)5:
                                break;
                            case (byte)0:
                                if (!TimerWallSet_Time.Enabled) // Запускаем таймер Преднастройки установки времени обработка ошибок соединения 
                                {
                                    TimerWallSet_Time.Enabled = true;
                                }
                                break;
                            case (byte)1:
                            case (byte)3:
                            case (byte)4:
                                if (!ThreadWorker485.FlagWorker485)
                                {
                                    ThreadWorker485.Worker485Start(true);
                                }
                                else
                                {
                                    ThreadWorker485.FlagSync = true;

                                }
                                break;
                       } 
                    }
                }
            }

        }

        /// <summary>
        /// Sleeps Delay ms, then checks GetAvalRAM against 60 MB. Below that it logs, creates a
        /// marker file under /run, saves TIME_SYNC and restarts a systemd service through BIN_BASH;
        /// any exception is swallowed. Example: 61440 kB gives 60, so nothing happens, while 60000
        /// kB gives 58 and triggers the restart.
        /// </summary>
        static public void ClearRAM_MEMORY(int Delay)
        {
            Thread.Sleep(Delay);
            try
            {
                long AvalRAM = GetAvalRAM();
                if (AvalRAM < 60)
                {
                    Console.WriteLine("RESTART : Memory Available = " + AvalRAM + "< minSizeRAM = " + 60 + " Mb");
                    File.Create("/run/skip-flashing-fpga");
                    Save_TIME_SYNC();
                    BIN_BASH("systemctl restart welneren-core");
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Writes TIME_SYNC as one line to temp_TIME_SYNC in the process's current directory and
        /// ignores any error; Read_TIME_SYNC reads it back.
        /// </summary>
        static public void Save_TIME_SYNC()
        {

            try
            { 
                File.WriteAllLines("temp_TIME_SYNC", new string[] { TIME_SYNC.ToString() });
            }
            catch
            { }
        }
        /// <summary>
        /// Restores TIME_SYNC from the first line of temp_TIME_SYNC when the file exists; a missing
        /// file or a line that does not parse leaves the value unchanged.
        /// </summary>
        static public void Read_TIME_SYNC()
        {
            try
            {
                if (File.Exists("temp_TIME_SYNC"))
                {
                    TIME_SYNC = Convert.ToInt64(File.ReadAllLines("temp_TIME_SYNC")[0]);
                }
            }
            catch
            { }
            // This write to "temp" runs whether or not the file existed, and it sits outside the
            // try, so its exceptions reach the caller.
            File.WriteAllLines("temp", new string[] { TIME_SYNC.ToString() });
        }
        /// <summary>
        /// Returns available memory in MB, or 1000 when /proc/meminfo or its MemAvailable line is
        /// missing. A line such as "MemAvailable:   61440 kB" is split on spaces; empty and
        /// non-numeric tokens throw and are skipped, and the first numeric token is the kB value,
        /// so 61440 / 1024 gives 60.
        /// </summary>
        static private long GetAvalRAM()
        {
            long MemAvailable = 1000;
            if (File.Exists("/proc/meminfo"))
            {
                foreach (string s in File.ReadAllLines("/proc/meminfo"))
                {
                    foreach (string x in s.Split(':').ToArray())
                    {
                        if (x == "MemAvailable")
                        {
                            foreach (string p in s.Split(' ').ToArray())
                            {
                                try
                                {
                                    MemAvailable = Convert.ToInt64(p);
                                    return (MemAvailable / (1024));
                                }
                                catch
                                { continue; }
                            }
                        }
                    }
                }
            }
            return (MemAvailable);

        }
        /// <summary>
        /// Runs only on wall devices: the command is prefixed with "H-W", RS232.DeviceName and a
        /// space, then sent by UDP_Client on a thread-pool task, so the caller does not wait for
        /// it.
        /// </summary>
        static private void Send_UDP_CMD(string CMD)
        {
            if (FlagWall)
            {
                try
                {
                    CMD = "H-W" + RS232.DeviceName + " " + CMD;
                    Task.Run(() => { UDP_Client.Send(CMD); });
                }
                catch { }
            }
        }
        #endregion TimerSyncTime

    }
}
