/*
 * Starts the device program and runs it until exit. It loads settings, decides whether to run in
 * wall mode, and reads an encrypted config that holds the hardware identity and an activation
 * flag. It then queries the display over I2C for the FPGA version, DNA and hardware, and may flash
 * or check the FPGA. From these results it sets a numeric Mode, ModeRegistration and the device
 * name, and nearly every later step reads or rewrites Mode, so the order of the steps matters.
 * Once the mode is fixed it starts the timers, sets up RS-485 and time sync, applies licence
 * state, connects the player and server sockets, and keeps Main alive in an endless loop.
 */
using System;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Ports;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.IO;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using RSAEncryptionLib;

namespace CyvoLin
{
	partial class MainClass
	{
		/// <summary>
		/// Socket connections: VLC carries player commands, and ServisIR is opened only in wall
		/// mode for IR data.
		/// </summary>
		public static Socket_LIB VLC;
		public static Socket_LIB ServisCRM;
		public static Socket_LIB ServisIR;
		public static I2C_Display Display;

		private static System.Timers.Timer TimerRC;

		/// <summary>
		/// Timers created by the SetTimer… calls near the end of Main's start-up sequence.
		/// </summary>
		private static System.Timers.Timer TimerPlaylistCRM;
		private static System.Timers.Timer TimerStatisticCRM;
		private static System.Timers.Timer TimerSync;
        private static System.Timers.Timer TimerSyncTime;
        private static System.Timers.Timer TimerTestMode;
		private static System.Timers.Timer TimerCheckLicense;
		private static System.Timers.Timer TimerMonitorCRM;
		private static System.Timers.Timer TimerErrorMode;
		public static System.Timers.Timer TimerWallSet_Time;
        public static System.Timers.Timer VLCSENDSet_Time;
        private static DateTime DateStart;
        private static DateTime DateStop;

        public static int Temperature;
        /// <summary>
        /// Start time in UTC, set once at the top of Main.
        /// </summary>
        private static DateTime Date_MONITOR_TURNED_ON;

        /// <summary>
        /// Loaded from PathSettings before any other step, and read by almost every later step for
        /// paths, flags and mode values.
        /// </summary>
        public static Setting SettingLocal;
        private static bool Flag_DEVIATION_ENGINE_SPEED;
        private static bool Flag_CRITICAL_TEMP;
        private static bool Flag_ERROR_3V_DROPPED;
        private static bool Flag_ERROR_5V_DROPPED;
        private static bool Flag_ERROR_RAY_BREAKED;
        //Licence function
        private static TimeLicence LicTime;
        private static ServerTCP_Service ServerServis;
        /// <summary>
        /// Media database opened at start-up. It is renewed unless FPGA flashing was skipped, and
        /// signed by CheckTimeLicence on one demo-licence transition.
        /// </summary>
        public static sqLite DB_Media;
        public static int TimerPause;
        public static int TimerPlay;
        public static int PositionSync;
        // Set this as a class field
        public static PerformanceCounter _ramCounter;

        #region 485 Interface
        //485 Interface
        public static RS232 RS232Port;
        #endregion
        #region Temperarure Brightness
        //Temperarure Brightness
        public static FiltrRGB_Brightness CheckTemp_Brightness;
        #endregion
        #region Signature 485
        /// <summary>
        /// Created during RS-485 start-up. Wall devices load a private key file into it, other
        /// devices a public key file.
        /// </summary>
        public static Signature DigitalSign485;
        #endregion
        #region Wall
        public static WallClass MainWall;
        #endregion
        #region Firmware Update
        public static FWSetting SettingFW;
        #endregion
        #region System Functions
        /// <summary>
        /// Generated once at the very start and handed to RS232.KeyPi before any serial port is
        /// opened.
        /// </summary>
        public static byte[] KeyEnc;
        #endregion
        #region Notification
        public static NotificationClass Notification;
        #endregion

		/// <summary>
		/// The steps run in a fixed order because each one narrows Mode: FPGA check, identity
		/// check, name file, then the mode switch, registration and sockets.
		/// </summary>
		static void Main (string[] args)
		{
            try
            {
                // Creation can fail when the performance category does not exist; the empty catch
                // lets start-up continue without a RAM counter.
                _ramCounter = new PerformanceCounter("Mono Memory", "Available Physical Memory");
            }
            catch { }
            KeyEnc = CryptographyPI.GenerateKEY();

            RS232.KeyPi = KeyEnc;

            DateTime Date_CURRENT = DateTime.Now;
            // Stored in UTC and printed in the general "G" date/time format.
            Date_MONITOR_TURNED_ON = Date_CURRENT.ToUniversalTime();
            Console.WriteLine("*** Brarolia KM-monitor Started {0} *** ", Date_MONITOR_TURNED_ON.ToString("G"));
            Console.WriteLine("*** Brarolia KM-monitor Ver = 0.69.49 *** ");
            // The marker is deleted at once, so the skip applies to this start only. While
            // FlagSkipFlash is set, the database is not renewed and the FPGA update check is
            // treated as result 1.
            if (File.Exists("/run/skip-flashing-fpga"))
            {
                File.Delete("/run/skip-flashing-fpga");
                FlagSkipFlash = true;
                //Read Last Syncronize Time  
                Read_TIME_SYNC();
            }

            // CountArg is incremented before the test, so args[CountArg] is the argument after the
            // flag. For {"-p", "/cfg/", "-w"}, the "-p" match has CountArg 1 and PathSettings
            // becomes "/cfg/". A trailing "-p" throws IndexOutOfRange, and the catch ends argument
            // parsing.
            int CountArg = 0;
            try
            {

                foreach (string arg in args)
                {
                    CountArg++;
                    if (arg == "-p")
                    {
                        PathSettings = args[CountArg];
                        Console.WriteLine("Path for settings = " + PathSettings);
                    }
                    if (arg == "-w")
                    {
                        FlagWall = true;
                        Console.WriteLine("Loading Wall Mode");
                    }
                }
            }
            catch { }
            //Load Setting
            SettingLocal = new Setting(PathSettings);
            // Wall mode can also come from the settings file when deviceType equals the wall enum
            // name, even without "-w".
            if (!FlagWall)
            {
                if (SettingLocal.deviceType == deviceType.wall.ToString())
                {
                    FlagWall = true;
                    Console.WriteLine("Loading Wall Mode");
                }
            }
            // The wall config path is built from FilePathForSettings, while the notification path
            // uses PathSettings directly.
            MainWall = new WallClass(SettingLocal.FilePathForSettings + "WallConfig", true);
            Notification = new NotificationClass(PathSettings + "Notification");
            if (!FlagWall)
            {
                // When Flag_GETTY is set, the serial login service on ttyMSM0 is stopped. Only
                // non-wall devices run this and read the firmware config.
                if (SettingLocal.Flag_GETTY)
                {
                    BIN_BASH("sudo systemctl stop serial-getty\\@ttyMSM0.service");
                }
                FWSetting.readAllConfig();
            }
            LicTime = new TimeLicence(SettingLocal.FilePathForSettings + "lic");
            Console.WriteLine("EmergencyStop = " + SettingLocal.EmergencyStop);
            MessageCRM.Clear();
            MessageErr.Clear();
            // A one-element default keeps CONF[0] comparisons valid when there is no config file
            // or it cannot be read.
            string[] CONF = new string[1] { "" };
            FlagActivationCRM = false;
            string Hardware = "";
            if (File.Exists(SettingLocal.FilePathForConfig + "config"))
            {
                try
                {
                    string[] lines = File.ReadAllLines(SettingLocal.FilePathForConfig + "config");
                    if (lines != null)
                    {
                        // The first line decrypts to two newline-separated values: the identity
                        // "DNA:Hardware" and the activation flag as text. CONF[0] is encrypted
                        // again so it can be compared with HW, which is built in encrypted form
                        // further down.
                        CONF = Crypto.Decrypt(lines[0], "CONFIG_KEY_PLACEHOLDER").Split('\n').ToArray();
                        CONF[0] = Crypto.Encrypt(CONF[0], "CONFIG_KEY_PLACEHOLDER");
                        // A missing second line or a non-boolean text throws, and the catch resets
                        // to no identity and not activated.
                        FlagActivationCRM = Convert.ToBoolean(CONF[1]);
                    }
                }
                catch
                {
                    CONF = new string[1] { "" };
                    FlagActivationCRM = false;
                    Hardware = "";
                }
            }
            if (SettingLocal.windows_OR_linux)
            {
                Console.WriteLine("Config for Windows");
            }
            else
            {
                Console.WriteLine("Config for Linux");
            }
            //I2C Drive
            Display = new I2C_Display(SettingLocal.FilePathForRC)
            {
                windows_OR_linux = SettingLocal.windows_OR_linux,
                R = SettingLocal.R,
                G = SettingLocal.G,
                B = SettingLocal.B,
                Angle = SettingLocal.Angle,
                I2CName = SettingLocal.I2CName,
                I2CAddress = SettingLocal.I2CAddress,
            };
            // The identification LED starts blinking at 300 ms. It changes to 800 ms later if the
            // device is not activated in CRM.
            Display.TimerLed.Interval = 300;
            Display.FilePathForSettingLocal = SettingLocal.FilePathForSettingLocal;
            CyvoLin.PlayList.FilePathForSettingLocal = SettingLocal.FilePathForSettingLocal;

            DB_Media = new sqLite(SettingLocal.FilePathForDB, "MediaBase.db");
            if (!FlagSkipFlash)
            {
                // The database is renewed on every normal start, but not after a start marked to
                // skip FPGA flashing.
                DB_Media.RenewDB();
            }
            // This must run before the VLC socket is created, because it sets PortVLC, FlagUnix
            // and UnixName.
            ParseCommandVLC();
            // 255 matches no case of the mode switch below unless a later step assigns a real
            // mode.
            Mode = 255;

            if (SettingLocal.windows_OR_linux)
            {
                // Only the Windows configuration launches the player process from here.
                StartPlayer();
            }

            // For a UNIX-socket setup PortVLC is "0" and Connect uses UnixName instead.
            VLC = new Socket_LIB(Convert.ToInt32(PortVLC));
            VLC.OnRecive += OnReciveVLC;
            VLC.Connect(UnixName, FlagUnix);

            string HW = "";

            if (!FlagWall)
            {
                VersionFPGA = Display.ReadVersionFPGA();
                Display.IdentificatorLed_ON();
                // A read error with no config file is treated as an unflashed FPGA ("0.0.0") and
                // the I2C error is cleared. With a config file present, "error" goes to the
                // default branch and ends in Mode 5.
                if ((VersionFPGA == "error") && (!File.Exists(SettingLocal.FilePathForConfig + "config")))
                {
                    VersionFPGA = "0.0.0";
                    Display.ErrorI2C = false;
                }
                Console.Write("VersionFPGA = " + VersionFPGA + " \n");
                int flashResult = 0;
                switch (VersionFPGA)
                {
                    case "0.0.0":
                        // For an unflashed FPGA, a non-empty test.xsvf is written on a separate
                        // thread with argument 0. A missing or empty file reports 3004 and sets
                        // Mode 5.
                        if (File.Exists(SettingLocal.FilePathForFPGA + "test.xsvf"))
                        {
                            FileInfo f2 = new FileInfo(SettingLocal.FilePathForFPGA + "test.xsvf");
                            if (f2.Length != 0)
                            {
                                var ThreadWriteXSVF = new Thread(WriteXSVF);
                                ThreadWriteXSVF.Start(0);
                                flashResult = 2;
                            }
                            else
                            {
                                MessageCRM.Add(3004);
                                MessageErr.Add(3004);
                                Mode = 5;
                                flashResult = 2;
                            }
                        }
                        else
                        {
                            MessageCRM.Add(3004);
                            MessageErr.Add(3004);
                            Mode = 5;
                            flashResult = 2;
                        }
                        switch (flashResult)
                        {
                            case 0:
                                Mode = 5;
                                MessageCRM.Add(3003);
                                MessageErr.Add(3003);
                                break;
                            case 1:
                                MessageCRM.Add(1006);
                                MessageErr.Add(1006);
                                //LoadMode
                                Mode = SettingLocal.ModeFile;
                                break;
                            case 3:
                                Mode = 4;
                                FlagActivationCRM = false;
                                MessageCRM.Add(3004);
                                MessageErr.Add(3004);
                                break;
                        }
                        break;
                    default:
                        // When not skipped, СheckUpdateFPGA decides the result. A skipped flash
                        // counts as result 1: keep the mode from the settings file and report only
                        // 1006.
                        ModeRegistration = 4;
                        if (!FlagSkipFlash)
                        {
                            flashResult = СheckUpdateFPGA();
                        }
                        else
                        {
                            flashResult = 1;
                        }
                        switch (flashResult)
                        {
                            // Result 0 takes the mode from file with messages 3003 and 1006 and
                            // then pushes the key to the display. Result 2 forces Mode 4 with
                            // 3004. Result 3 keeps the file mode but still reports 3004.
                            case 0:
                                //LoadMode
                                Mode = SettingLocal.ModeFile;
                                MessageCRM.Add(3003);
                                MessageCRM.Add(1006);
                                MessageErr.Add(3003);
                                MessageErr.Add(1006);

                                //Send key to OLED
                                int keyErr = Display.WriteKey(SettingLocal.FilePathForSettings + "key");
                                // WriteKey returns 0 for a key file error and 2 for a DNA error,
                                // both reported as 3009; 1 means the key was accepted.
                                switch (keyErr)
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
                                break;
                            case 1:
                                //LoadMode
                                Mode = SettingLocal.ModeFile;
                                MessageCRM.Add(1006);
                                break;
                            case 2:
                                Mode = 4;
                                MessageCRM.Add(3004);
                                MessageErr.Add(3004);
                                break;
                            case 3:
                                //LoadMode
                                Mode = SettingLocal.ModeFile;
                                MessageCRM.Add(3004);
                                MessageErr.Add(3004);
                                break;
                        }

                        // This overrides whatever the result switch set: a version read error
                        // always ends in Mode 5, registration state 2 and message 3005.
                        if (VersionFPGA == "error")
                        {
                            Mode = 5;
                            ModeRegistration = 2;
                            MessageCRM.Add(3005);
                            MessageErr.Add(3005);
                            Display.ErrorI2C = true;
                        }

                        break;
                }
            }
            else
            {
                // Wall devices have no FPGA, so the mode comes straight from the settings file.
                VersionFPGA = "Not Found";
                Mode = SettingLocal.ModeFile;
            }
            Console.Write("New VersionFPGA = " + VersionFPGA + " \n");
            if (Mode != 5)
            {
                if (VersionFPGA != "0.0.0")
                {
                    // The identity check runs only when no earlier step chose Mode 5 and the FPGA
                    // is flashed, which includes wall devices with version "Not Found".
                    string Code = Display.ReadDNA();
                    Hardware = Display.ReadHardware();
                    if (Code == "error")
                    {
                        Mode = 5;
                    }
                    else
                    {
                        HW = Crypto.Encrypt(Code + ":" + Hardware, "CONFIG_KEY_PLACEHOLDER");
                        // A mismatch, including when there is no config (CONF[0] == ""), treats
                        // the hardware as new. All .xsvf packages except test.xsvf are deleted
                        // after clearing their immutable attribute. The update date is reset,
                        // activation is cleared, Mode becomes 4, and a fresh config is written.
                        if (CONF[0] != HW)
                        {
                            //Delete packages
                            string[] FILs = new string[1] { "xsvf" };
                            foreach (string Item in GetFileNamesExtensions(SettingLocal.FilePathForFPGA, FILs))
                            {
                                if (Item != "test.xsvf")
                                {
                                    if (File.Exists(SettingLocal.FilePathForFPGA + Item))
                                    {
                                        IMMUTABLE(false, SettingLocal.FilePathForFPGA + Item);
                                        File.Delete(SettingLocal.FilePathForFPGA + Item);
                                    }
                                }
                            }
                            SettingLocal.DateUpdate = 0;
                            SaveDateUpdate();
                            Mode = 4;
                            FlagActivationCRM = false;
                            string[] TXT = new string[1];
                            // Written in the same format that is read at start-up: the encrypted
                            // text "Code:Hardware\nFalse".
                            TXT[0] = Crypto.Encrypt(Code + ":" + Hardware + "\n" + FlagActivationCRM, "CONFIG_KEY_PLACEHOLDER");
                            File.WriteAllLines(SettingLocal.FilePathForConfig + "config", TXT);
                            // Wall devices also lose their stored name and token files, so they
                            // must register again.
                            if (FlagWall)
                            {
                                if (File.Exists(SettingLocal.FilePathForSettings + Config.NameDev))
                                {
                                    File.Delete(SettingLocal.FilePathForSettings + Config.NameDev);
                                }
                                if (File.Exists(SettingLocal.FilePathForSettings + Config.TokenFile))
                                {
                                    File.Delete(SettingLocal.FilePathForSettings + Config.TokenFile);
                                }
                            }
                            Fsync();
                        }
                    }
                }
            }

            // In error or unflashed state, the device name is taken in this order: the stored
            // encrypted identity, then the first line of errconfig, then a new "ErrorName:" plus
            // ten random letters. The new name is saved to errconfig so it stays the same across
            // restarts.
            if ((Mode == 5) || (VersionFPGA == "0.0.0"))
            {
                ModeRegistration = 2;
                //Error Register Config

                //Generate for name Device
                if (CONF[0] != "")
                {
                    HW = CONF[0];
                }
                else
                {
                    if (File.Exists(SettingLocal.FilePathForErrorConfig + "errconfig"))
                    {
                        string[] TXTErr = File.ReadAllLines(SettingLocal.FilePathForErrorConfig + "errconfig");
                        HW = TXTErr[0];
                    }
                    else
                    {
                        HW = "ErrorName:" + GenerateName();
                        StreamWriter file2 = new StreamWriter(SettingLocal.FilePathForErrorConfig + "errconfig");
                        file2.WriteLine(HW);
                        file2.Close();
                    }
                }
            }
            // m_tbName keeps this identity-based name for the licence read even after HW is
            // replaced by the barcode name below.
            m_tbName = HW;

            Console.WriteLine("ActivationCRM = " + FlagActivationCRM.ToString());

            // Runs only when Mode still equals the settings mode, that is, no error or
            // re-registration was chosen above.
            if ((Mode == SettingLocal.ModeFile))
            {
                //Создание файла с состоянием активации монитора в КРМ "ActivateMode"
                try
                {
                    // The ActivateMode marker file mirrors FlagActivationCRM on disk. When
                    // activated the LED is off; when not activated it blinks at 800 ms.
                    if (FlagActivationCRM == true)
                    {
                        Display.IdentificatorLed_OFF();
                        if (!File.Exists(SettingLocal.FilePathForConvertDiagnostic + "ActivateMode"))
                        {
                            File.Create(SettingLocal.FilePathForConvertDiagnostic + "ActivateMode");
                        }
                    }
                    else
                    {
                        Display.TimerLed.Interval = 800;
                        Display.IdentificatorLed_ON();

                        if (File.Exists(SettingLocal.FilePathForConvertDiagnostic + "ActivateMode"))
                        {
                            File.Delete(SettingLocal.FilePathForConvertDiagnostic + "ActivateMode");
                        }
                    }
                }
                catch
                {
                    Console.WriteLine("Error Create File ActivateMode");
                }

                if (!FlagWall)
                {
                    // When WIFI_HOST reports true, Mode 3 is chosen and global sync is skipped and
                    // cleared. CheckTimeLicence then keeps FlagGlobalSync false.
                    if (Display.WIFI_HOST())
                    {
                        Mode = 3;
                        FlagSkipGlobalSync = true;
                        FlagGlobalSync = false;
                    }
                }
            }

            if (File.Exists(SettingLocal.FilePathForSettings + Config.NameDev))
            {
                //Finded Name from 485, inside Mode Registration
                FileInfo Size = new FileInfo(SettingLocal.FilePathForSettings + Config.NameDev);
                // An empty name file is deleted and forces Mode 4, the same result as having no
                // name file at all.
                if (Size.Length == 0)
                {
                    File.Delete(SettingLocal.FilePathForSettings + Config.NameDev);
                    Fsync();
                    Mode = 4;
                }
                else
                {
                    NameBarcode = File.ReadAllLines(SettingLocal.FilePathForSettings + Config.NameDev)[0];
                    if (!FlagWall)
                    {
                        // The diagnostic video is rebuilt only when DiagnosticVideo is 1 or the
                        // default diagnostic notification file is missing, and only if the source
                        // DiagnosticTemp.mp4 exists.
                        if ((SettingLocal.DiagnosticVideo == 1) || !File.Exists(SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.Diagnostic.Default, NotificationType.Default)))
                        {
                            if (File.Exists(SettingLocal.FilePathForLogo + "DiagnosticTemp.mp4"))
                            {
                                string[] TxtTemp = new string[2];

                                // DiagonsticTempFlag holds the name and MD5 from the last
                                // conversion on two lines. Fewer lines leave TempNameBarcode and
                                // TempHash unchanged.
                                if (File.Exists(SettingLocal.FilePathForConvertDiagnostic + "DiagonsticTempFlag"))
                                {
                                    TxtTemp = File.ReadAllLines(SettingLocal.FilePathForConvertDiagnostic + "DiagonsticTempFlag");
                                    if (TxtTemp.Length > 1)
                                    {
                                        TempNameBarcode = TxtTemp[0];
                                        TempHash = TxtTemp[1];
                                    }
                                }

                                string ComputedHash = CyvoLin.PlayList.ComputeMD5Checksum(SettingLocal.FilePathForLogo + "DiagnosticTemp.mp4");
                                // A new conversion starts when the source video changed, the
                                // device name changed, or the default diagnostic file is missing.
                                // Otherwise only the DiagnosticVideo marker is removed.
                                if ((ComputedHash != TempHash) || (TempNameBarcode != NameBarcode) || !File.Exists(SettingLocal.FilePathForLogo + Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.Diagnostic.Default, NotificationType.Default)))
                                {
                                    //Initialize display
                                    if (!Display.DisplayInit(Display.R, Display.G, Display.B))
                                    {
                                        Console.WriteLine("ERROR : Display NO INIT");
                                    }
                                    else
                                    {
                                        Console.WriteLine("Display INIT");
                                    }
                                    Thread.Sleep(100);

                                    Console.WriteLine("Flag_VLC_START = " + Flag_VLC_START.ToString());
                                    // While the conversion runs, the player shows the "video
                                    // convert" wait notification.
                                    PlayList.SetPlayMedia(SettingLocal.FilePathForLogo, Notification.GetFileName(SettingLocal.FilePathForLogo, Notification.Settings.Wait.VideoConvert, NotificationType.Wait));
                                    FlagSDCard = true;

                                    Display.СircleOFF();

                                    // The embedded image gets the name drawn in 46 pt bold white
                                    // Arial at (188, 305) and is saved as Mask.png. The first
                                    // three characters are dropped, so "ABC12345" draws "12345".
                                    ZensaVio.Resource1.Image.Save("Image.png");
                                    using (var image = System.Drawing.Image.FromFile("Image.png"))
                                    {
                                        using (Graphics gr = Graphics.FromImage(image))
                                        {
                                            string NAME = NameBarcode.Substring(3);
                                            Font font = new Font("Arial", 46, FontStyle.Bold);
                                            SolidBrush BrushAnnouncement = new SolidBrush(Color.White);
                                            PointF PointName = new PointF(188, 305);
                                            StringFormat StringFormatName = new StringFormat();
                                            gr.DrawString(NAME, font, BrushAnnouncement, PointName, StringFormatName);
                                        }
                                        image.Save("Mask.png");
                                    }
                                    //Convert Video 
                                    mut_FFMPEG.WaitOne();
                                    if (File.Exists("Image.png"))
                                    {
                                        File.Delete("Image.png");
                                    }
                                    Fsync();
                                    // The new hash and name are stored before ffmpeg runs, so the
                                    // next check compares against this conversion's inputs.
                                    TempHash = ComputedHash;
                                    TempNameBarcode = NameBarcode;
                                    // ffmpeg overlays Mask.png at 0:0 on DiagnosticTemp.mp4, adds
                                    // ConvertVideoArg, and writes CopyDiagnostic.mp4. Only on
                                    // success does it pipe a JSON log with code 5014 and text
                                    // "BUSH_FINISH" to local port 1337.
                                    BIN_BASH("ffmpeg -i " + SettingLocal.FilePathForLogo + "DiagnosticTemp.mp4 " + SettingLocal.ConvertVideoArg + " -vf 'movie=Mask.png [img]; [in] [img] overlay=0:0 [out]' -y \\\"" + SettingLocal.FilePathForLogo + "CopyDiagnostic.mp4\\\" && echo '{\\\"type\\\":\\\"log\\\",\\\"date\\\":\\\"0\\\",\\\"code\\\":5014,\\\"value\\\":\\\"0\\\",\\\"text\\\":\\\"BUSH_FINISH\\\"}' | nc 127.0.0.1 1337");
                                }
                                else if (File.Exists(SettingLocal.FilePathForConvertDiagnostic + "DiagnosticVideo"))
                                {
                                    File.Delete(SettingLocal.FilePathForConvertDiagnostic + "DiagnosticVideo");
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Mode = 4;
            }

            // Unless the device fell back to Mode 4, the barcode name from the name file replaces
            // the identity as the device name.
            if (Mode != 4)
            {
                if (NameBarcode != "")
                {
                    HW = NameBarcode;
                }
            }

            // The name is final here. The timers below are started whatever Mode turns out to be.
            Console.WriteLine("Device Name = " + HW);
            //Set Sync Timer
            SetTimerSync();
            //Set Sync Time Timer
            SetTimerSyncTime();
            //Set CRM time
            SetTimerPlaylistCRM();
            //Set Statistic CRM time
            SetTimerStatisticCRM();
            //Set Monitor CRM time
            SetTimerMonitorCRM();
            //Set TestMode
            SetTimerTestMode();
            //Set RC Timer
            SetTimerRC();
            //Set Check License function
            SetTimerCheckLicense();
            //Set ErrorMode _
            SetTimerErrorMode();
            VLCSENDSetTime();
            #region Select Mode
            // Diagnostic mode forces Mode 2, which has no case in the switch below, so no RS-485
            // or licence start-up runs.
            if(SocketChatClient.DiagnosticMode)
            {
                Mode = 2;
            }
            switch (Mode)
            {
                //Eragon Mode
                case 0:
                //MinoLor Mode
                case 1:
                //BraroLia Registration Mode
                case 3:
                //Windows Mode
                case 8:
                    // Modes 0, 1, 3 and 8 share the RS-485 start-up and the licence check.
                    ModeRegistration = 3;

                    #region Eragon Init
                    try
                    {
                        NameDev485 = HW;
                        RS232.CountSetTime = 0;
                        CyvoLin.TimeSyncClient.FlagBuzy485 = false;
                        // Algorithms 0 and 2 use RS485_1, while 1, 3, 4 and 5 use RS485_2. Any
                        // other value leaves RS232Port as it was, and if Open then throws, the
                        // catch at the end skips the rest of this block.
                        switch (SettingLocal.RS485_Algoruthm)
                        {
                            case 0:
                            case 2:
                                RS232Port = new RS485_1(FlagWall, HW, SettingLocal.PortName, SettingLocal.BaudRate);
                                break;
                            case 5:
                                RS232Port = new RS485_2(FlagWall, HW, SettingLocal.PortName, SettingLocal.BaudRate);
                                break;
                            case 1:
                            case 3:
                            case 4:
                                RS232Port = new RS485_2(FlagWall, HW, SettingLocal.PortName, SettingLocal.BaudRate);
                                break;
                        }
                        RS232Port.Open();

                        Display.DisplayInit(Display.R, Display.G, Display.B);
                        Thread.Sleep(100);
                        Display.СircleOFF();
                        // In algorithm 0 the loop runs while Count > 1, so it polls up to 14 times
                        // at 200 ms (about 2.8 s) for Flag485Connect.
                        int Count = 15;
                        DigitalSign485 = new Signature();
                        if (FlagWall)
                        {
                            if (File.Exists(SettingLocal.FilePathForSettingLocal + "PrivateKey485.xml"))
                            {
                                DigitalSign485.LoadPrivateKey(SettingLocal.FilePathForSettingLocal + "PrivateKey485.xml");
                            }
                            else
                            {
                                Console.WriteLine(SettingLocal.FilePathForSettingLocal + "PrivateKey485 not found");
                            }
                            // A wall device is the RS-485 side itself, so it marks the link as
                            // connected and stops the player. Algorithms 2 and 5 undo the player
                            // stop.
                            RS232.Flag485Connect = true;
                            FlagPlayerStop = true;
                            switch (SettingLocal.RS485_Algoruthm)
                            {
                                case 0:
                                    SetTimerWallSetTime();
                                    break;
                                case 2:
                                case 5:
                                    SetTimerWallSetTime();
                                    FlagPlayerStop = false;
                                    break;
                                case 1:
                                case 4:
                                    //We initiate a thread for analysis of 485 packets
                                    if (!ThreadWorker485.FlagWorker485)
                                    {
                                        ThreadWorker485.Worker485Start(false);
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            if (File.Exists(SettingLocal.FilePathForSettingLocal + "PublicKey485.xml"))
                            {
                                DigitalSign485.LoadPublicKey(SettingLocal.FilePathForSettingLocal + "PublicKey485.xml");
                            }
                            else
                            {
                                Console.WriteLine(SettingLocal.FilePathForSettingLocal + "PublicKey485 not found");
                            }
                            switch (SettingLocal.RS485_Algoruthm)
                            {
                                case 0:
                                    while (Count > 1)
                                    {
                                        Thread.Sleep(200);
                                        Count--;
                                        //Find 485 device or not
                                        if (RS232.Flag485Connect)
                                        {
                                            // In Mode 3 or 7 a found device does not stop the
                                            // player; in other modes it does.
                                            if ((Mode == 3) || (Mode == 7))
                                            {
                                                break;
                                            }
                                            FlagPlayerStop = true;
                                            break;
                                        }
                                    }
                                    break;
                                case 1:
                                case 3:
                                case 4:
                                    //SEND SET NAME
                                    if (RS232Port.Eragon_SEND_Name(NameDev485))
                                    {
                                        //SEND SET RPM
                                        FWSetting.Check_RPM(SettingLocal.RPM_SET);
                                        Task.Run(() => RS232Port.Eragon_SEND_RPM(SettingLocal.RPM_SET, false));
                                    }
                                    break;
                                case 5:
                                    break;
                            }
                        }
                    }
                    catch { }

                    #endregion

                    #region NTP
                    // For non-wall devices, time sync is changed only in Mode 0: it is turned off
                    // when RS-485 is connected and on when it is not. Wall devices follow the
                    // Local_NTP_Cient setting instead.
                    if (!FlagWall)
                    {
                        if (RS232.Flag485Connect)
                        {
                            if (Mode == 0)
                            {
                                Network_NTP_Client_OFF();
                            }
                        }
                        else
                        {
                            if (Mode == 0)
                            {
                                Network_NTP_Client_ON();
                            }
                        }
                    }
                    else
                    {
                        if (SettingLocal.Local_NTP_Cient)
                        {
                            Local_NTP_Client_ON();
                        }
                        else
                        {
                            Local_NTP_Client_OFF();
                        }
                    }
                    #endregion
                    // The licence is read using both the identity name and the barcode name, then
                    // applied at once.
                    LicTime.ReadLicence(m_tbName, NameBarcode);
                    CheckTimeLicence();

                    break;
                //BraroLia Error Mode
                case 5:
                    // Error modes read the licence but do not run CheckTimeLicence.
                    ModeRegistration = 2;
                    LicTime.ReadLicence(m_tbName, NameBarcode);
                    break;
                //BraroLia Error Version FPGA
                case 6:
                    ModeRegistration = 4;
                    LicTime.ReadLicence(m_tbName, NameBarcode);
                    break;
            }

            //Check Registration
            CheckRegistration();
            #endregion
            //Sending player configuration

            if (!SocketChatClient.DiagnosticMode)
            {
                // Diagnostic mode is forced again here, since CheckTimeLicence and
                // CheckRegistration may have changed Mode after the first override.
                ConfigSetMode(Mode);
            }
            else
            {
                Mode = 2;
                ConfigSetMode(Mode);
            }
            // From here on, CheckTimeLicence also calls SetMode and the playlist methods, not just
            // the Mode and flag updates.
            FlagLoadMode = true;
            if (FlagWall)
            {
                //LOAD CONFIG LIBRARY DLL "Casino"
                new Casino(SettingLocal.RS485_Algoruthm);
                //We initialize the thread to process the data coming from the device throw the cs
                ServisIR = new Socket_LIB(SettingLocal.PortIR);
                // Wall devices attach the IR handler before connecting so that incoming data
                // reaches it.
                ServisIR.OnRecive += OnReceiveServisIR;
                ServisIR.Connect("", false);
                StartIR();
            }
            // Handlers are attached and media paths set before Connect so the first server
            // messages are handled.
            Socket.OnReceiveMessage += OnReceivedData;
            Socket.OnConnectErrorMessage += OnConnectError;

            Socket.FilePathForMedia = SettingLocal.FilePathForMedia;
            Socket.FilePathForPlaylist = SettingLocal.FilePathForPlaylist;

            Socket.ErrorConnect = 0;
            Socket.DeviceName = HW;
            // ListName holds only the current device name.
            ListName.Clear();
            ListName.Add(Socket.DeviceName);
            Socket.Connect("", true);
            // On Windows, console lines are forwarded to the player and "exit" shuts it down and
            // returns. On Linux usercmd is always empty, so the loop only sleeps and keeps the
            // process alive for the timers and sockets.
            while (true)
            {
                string usercmd;
                if (SettingLocal.windows_OR_linux)
                {
                    usercmd = Console.ReadLine();
                }
                else
                {
                    usercmd = "";
                }

                Thread.Sleep(1000);
                if (usercmd == "exit")
                {
                    VLC.Send("quit");
                    Thread.Sleep(200);
                    VLC.Disconnect();
                    VLC.Thread_Stop();
                    return;
                }
                else
                {
                    if (SettingLocal.windows_OR_linux)
                    {
                        VLC.Send(usercmd);
                    }
                }
            }
        }

        /// <summary>
        /// Enables and restarts systemd-timesyncd and sets FlagNTP_CRM; wall devices skip it.
        /// </summary>
        public static void Network_NTP_Client_ON()
		{
            if (!FlagWall)
            {
                BIN_BASH("/bin/systemctl enable systemd-timesyncd; /bin/systemctl restart systemd-timesyncd");
                RS232.FlagNTP_CRM = true;
                Console.WriteLine("Network_NTP_Client_ON()");
            }
        }
		/// <summary>
		/// Stops and disables systemd-timesyncd and clears FlagNTP_CRM; wall devices skip it.
		/// </summary>
		public static void Network_NTP_Client_OFF()
		{
            if (!FlagWall)
            {
                BIN_BASH("/bin/systemctl stop systemd-timesyncd; /bin/systemctl disable systemd-timesyncd");
                RS232.FlagNTP_CRM = false;
                Console.WriteLine("Network_NTP_Client_OFF()");
            }
        }

        /// <summary>
        /// Runs the same commands as Network_NTP_Client_ON without the wall check: it enables and
        /// restarts systemd-timesyncd and sets FlagNTP_CRM true.
        /// </summary>
        public static void Local_NTP_Client_OFF()
        {
            BIN_BASH("/bin/systemctl enable systemd-timesyncd; /bin/systemctl restart systemd-timesyncd");
            RS232.FlagNTP_CRM = true;
            Console.WriteLine("Local_NTP_Client_OFF()");
        }

        /// <summary>
        /// Stops and disables systemd-timesyncd and clears FlagNTP_CRM, with no wall check.
        /// </summary>
        public static void Local_NTP_Client_ON()
        {
            BIN_BASH("/bin/systemctl stop systemd-timesyncd; /bin/systemctl disable systemd-timesyncd");
            RS232.FlagNTP_CRM = false;
            Console.WriteLine("Local_NTP_Client_ON()");
        }

		/// <summary>
		/// Builds ten lowercase letters: Next(0, 26) returns 0–25, and 'a' + 2 gives 'c'. A new
		/// time-seeded Random is created on each call.
		/// </summary>
		private static string GenerateName()
		{
			string r = "";
			var random = new Random();
			for (int i = 0; i < 10; i++)
			{
				int Part = random.Next(0, 26);
				char CodePart = (char)('a' + Part);
				r = r + CodePart.ToString();
			}
			return r;
		}
		/// <summary>
		/// Mode 7 marks an expired time licence. ModeLic remembers the last mode that was not 7 so
		/// it can be restored. For example, Mode 0 with a failing licence switches the playlist,
		/// logs 1008 "1" and sets Mode 7. Later failing calls stay silent. When the licence is
		/// valid again, ModeLic 0 differs from 7, so SetMode(0) restores it and 1008 "0" is logged.
		/// </summary>
		private static void CheckTimeLicence()
		{
            FlagCheckLic = true;
            if (Mode != 7)
            {
                ModeLic = Mode;
            }
            if (LicTime.CheckLicenseTime() == true)
            {
                if (ModeLic != Mode)
                {
					if (FlagLoadMode)
					{
                        SetMode(ModeLic);
                    }
                    Mode = ModeLic;
                    SendCRM_ErrorWarning("log", 1008, "END_LICENCE_TIME", "0");
                }
            }
            else
            {
                if (Mode != 7)
                {
					if (FlagLoadMode)
					{
                        ErrorLicenceSetPlaylist();
                    }
                    SendCRM_ErrorWarning("log", 1008, "END_LICENCE_TIME", "1");
                }
                Mode = 7;
                
            }
            // Sync licence: log 1009 only on a change of FlagGlobalSync. When FlagSkipGlobalSync
            // is set, the flag is never raised.
            if (LicTime.CheckLicenseTimeSync() == true)
            {
                if (FlagSkipGlobalSync == false)
                {
                    if (FlagGlobalSync == false)
                    {
                        SendCRM_ErrorWarning("log", 1009, "END_LICENCE_SYNC", "0");
                    }
                    FlagGlobalSync = true;
                }
            }
            else
            {
                if (FlagGlobalSync == true)
                {
                    SendCRM_ErrorWarning("log", 1009, "END_LICENCE_SYNC", "1");
                }
                FlagGlobalSync = false;
            }
            // Demo licence: SetModePlaylist runs only when the state changes, and only after
            // FlagLoadMode is set.
            if (LicTime.CheckLicenseTimeDemo() == true)
            {
                if (FlagLicenseDemo == false)
                {
                    SendCRM_ErrorWarning("log", 1010, "END_LICENCE_DEMO", "0");

                    FlagLicenseDemo = true;
					if (FlagLoadMode)
					{
                        SetModePlaylist();
                    }
                }
                FlagLicenseDemo = true;
            }
            else
            {
                if (FlagLicenseDemo == true)
                {
                    bool FlagGo = true;
					try
                    {
						// On leaving demo, status 0 starts demo signing and signs the database,
						// and status 1 only starts signing; both skip SetModePlaylist. Status 2,
						// or an exception, keeps FlagGo true so the playlist is reset.
						switch (TimeLicence.FlagForDemo.CheckFlagStatus())
						{
							case 0:
								TimeLicence.FlagForDemo.StartDemoSign();
								DB_Media.Sign_DB();
								FlagGo = false;
								break;
							case 1:
								TimeLicence.FlagForDemo.StartDemoSign();
								FlagGo = false;
								break;
							case 2:
								break;
						}
					}
					catch { }

					SendCRM_ErrorWarning("log", 1010, "END_LICENCE_DEMO", "1");
                    FlagLicenseDemo = false;
                    if (FlagLoadMode & FlagGo)
					{
                        SetModePlaylist();
                    }
                }
                FlagLicenseDemo = false;
            }
            // The licence file is rewritten only when LicTime has marked it as changed.
            if (LicTime.FlagWrite)
            {
                LicTime.WriteLicenceFile();
            }
        }
		/// <summary>
		/// Runs the registration script only once per device, in the settings mode or Mode 3. The
		/// RegistrationMode marker file stops it from running again on later starts.
		/// </summary>
		private static void CheckRegistration()
		{
            if ((Mode == SettingLocal.ModeFile) || (Mode == 3))
            {
                if (!File.Exists(SettingLocal.FilePathForConvertDiagnostic + "RegistrationMode"))
                {
                    BIN_BASH("/usr/share/welneren/core/set-registration.sh");
                    ModeRegistration = 3;
                    Console.WriteLine("ModeRegistration = Finish");
                    File.Create(SettingLocal.FilePathForConvertDiagnostic + "RegistrationMode");
                    Fsync();
                }
            }
        }
		private static void ParseCommandVLC()
		{
            try
            {
                if (SettingLocal.cmdComands != "")
                {
                    string[] COM = SettingLocal.cmdComands.Split(';').ToArray();
                    switch (COM[0])
                    {
                        case "TCP":
                            SettingLocal.cmdComands = COM[2] + ":" + COM[3];
                            PortVLC = COM[3];
                            break;
                        case "UNIX":
                            SettingLocal.cmdComands = COM[1];
                            FlagUnix = true;
                            PortVLC = "0";
                            UnixName = COM[2];
                            break;
                        default:
                            PortVLC = "4444";
                            SettingLocal.cmdComands = "";
                            Console.Write("ERROR cmdComands TCP/UNIX  VLC!\n");
                            break;
                    }
                }
            }
            catch (Exception)
            {
                Console.Write("ERROR Comand VLC!\n");
            }
        }
    }
}
