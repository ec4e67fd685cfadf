/*
 * Builds the device's runtime configuration in one object, in a fixed order. The constructor first
 * reads paths, ports and serial settings from setting.xml through ReadSetting. It then overrides
 * many of them from a JSON global config deserialized into GlobalSettingData, and creates the
 * configured directories. Next it loads SettingLocal.xml, copies each recognised element into a
 * field, and appends any element that was absent using the field's current value, so after one
 * start the file holds every known key. SaveSetting and SaveSettingLocal write that same XML file
 * back, GetPlaylistName rereads one value from it, and several values are also pushed into static
 * members of Config, RS232, I2C_Display and Engine_1.
 */
using System;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization.Json;
using Mono.Data.Sqlite;

namespace CyvoLin
{
    /// <summary>
    /// All fields are public. Their initializers stay in force when no source supplies a value, and
    /// for keys kept in SettingLocal.xml they are also the text appended to the file when the
    /// element is missing.
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// Loaded from the DiskFreeSpaceThreshold element of SettingLocal.xml and parsed as Int64;
        /// this initializer is what gets written there when the element is missing.
        /// </summary>
        public long DiskFreeSpaceThreshold = 100000000;

        /// <summary>
        /// Set from the PlaylistName element during construction; GetPlaylistName refreshes it from
        /// disk on each call.
        /// </summary>
        public String PlaylistName = "";

        /// <summary>
        /// Value of the Mode element. Only 0, 1 and 2 are kept; anything else becomes 0 in memory
        /// while the file keeps its original text.
        /// </summary>
        public Byte ModeFile;
        /// <summary>
        /// Set from the AutoUpdateFPGA element; when that element is missing, the default false is
        /// written.
        /// </summary>
        public bool FlagAutoUpdateFPGA;
        /// <summary>
        /// R, G and B are stored in SettingLocal.xml as hexadecimal text with no prefix. The
        /// defaults 255, 110 and 140 are written as ff, 6e and 8c and read back with base 16.
        /// </summary>
        public byte R = 255;
        public byte G = 110;
        public byte B = 140;
        public int Angle;
        /// <summary>
        /// Chooses which block of setting.xml is applied: true takes the windows block, false the
        /// linux block. False also makes Fsync run a sync command after each save.
        /// </summary>
        public bool windows_OR_linux = false;
        /// <summary>
        /// Set from the DateUpdate element, parsed as Int64; written as 0 when missing.
        /// </summary>
        public long DateUpdate;
        public int PortServis = 1336;
        public int PortIR = 1339;
        /// <summary>
        /// Becomes 1 when a DiagnosticVideo file exists in FilePathForConvertDiagnostic; otherwise
        /// it stays 0.
        /// </summary>
        public int DiagnosticVideo;

        /// <summary>
        /// Set from the Shift element. Whether that element was found is tracked through
        /// CreateShift rather than through a local flag.
        /// </summary>
        public int Shift;

        /// <summary>
        /// Path fields are joined to file names by plain string concatenation (for example
        /// FilePathForSettingLocal + SettingLocal.xml), so a configured directory needs its
        /// trailing separator.
        /// </summary>
        public string FilePathForMedia = "";
        public string FilePathForPlaylist = "";
        public string FilePathForRC = "";
        public string FilePathForSettings = "";
        public string FilePathForLogo = "";
        public string FilePathForTemp = "";
        public string FilePathForSettingLocal = "";
        public string FilePathForConfig = "";
        public string FilePathForErrorConfig = "";
        public string FilePathForFPGA = "";
        public string FilePathForConvertDiagnostic = "";
        public string FilePathForDB = "";
        public string FileHWSetting = "";
        public string FileFWSetting = "";
        /// <summary>
        /// Kept unless a FileDNA_GPU element in setting.xml replaces it; the global config never
        /// sets it.
        /// </summary>
        public string FileDNA_GPU = "/proc/cpuinfo";
        /// <summary>
        /// Only set from setting.xml. While it stays empty, File.Exists returns false and the whole
        /// global-config step is skipped.
        /// </summary>
        public string FileGlobalConfig = "";
        public string FilePathForButton_WifiHost = "";
        public string FilePathForSetHostname = "";

        public string cmdWorkingDirectory = "";
        public string cmdComands = "";

        /// <summary>
        /// cmdCRM and cmdIR come from the cmdComands child of the CRM and IR blocks of setting.xml.
        /// </summary>
        public string cmdCRM = "";
        public string cmdIR = "";


        /// <summary>
        /// I2CName and I2CAddress come from the Display block of setting.xml.
        /// </summary>
        public string I2CName = "/dev/i2c-3";
        /// <summary>
        /// The address text is parsed as hexadecimal, so the text 17 gives this same 0x17 (23
        /// decimal).
        /// </summary>
        public int I2CAddress = 0x17;


        /// <summary>
        /// Both CRM paths can be set by the CRM block of setting.xml. The global config then
        /// replaces them with a sub-path appended to the base playlist or media path.
        /// </summary>
        public string FilePathForPlaylistCRM = "";
        public string FilePathForMediaCRM = "";

        /// <summary>
        /// Set from the StatisticCRM_Interval element; 3600 is written when the element is missing.
        /// </summary>
        public int StatisticCRM_Interval = 3600;

        /// <summary>
        /// Static, so one value is shared by every Setting instance; each construction that finds
        /// media.mediaCRM in the global config overwrites it.
        /// </summary>
        public static string mediaCRM = @"crm/";

        /// <summary>
        /// Holds the whole text of the DiagnosticVideo file when that file exists.
        /// </summary>
        public string ConvertVideoArg = "";

        public int minVolume;

        /// <summary>
        /// Integer form of an Algorithm485 value chosen from RS485.className in the global config;
        /// it stays 0 when no class name is given.
        /// </summary>
        public int RS485_Algoruthm;

        public string ClientID = "";

        /// <summary>
        /// Serial device name and speed. setting.xml may set both, and RS485.dev in the global
        /// config then overrides PortName.
        /// </summary>
        public string PortName = "COM1";
        public int BaudRate = 115200;

        /// <summary>
        /// TimeForTest and CountTimeTest are read from and written to SettingLocal.xml like the
        /// other local keys.
        /// </summary>
        public int TimeForTest = 121;

        public int Volume = 100;
        public int maxVolume = 300;

        /// <summary>
        /// Parsed with Convert.ToBoolean, so the file holds True or False.
        /// </summary>
        public bool Local_NTP_Cient = false;

        /// <summary>
        /// Replaced in the constructor by I2C_Display.Sector, which the linux Sector entry of
        /// setting.xml may have set. A Sector element in SettingLocal.xml then wins and is also
        /// written back to I2C_Display.Sector.
        /// </summary>
        public Int16 Sector = 1024;
        /// <summary>
        /// Accepted range is 500 to 1000. A stored value outside it is replaced by 670, and the
        /// result is copied into Engine_1.RPM.
        /// </summary>
        public UInt16 RPM_SET = 670;
        public UInt16 ALARM_TIME = 2000;

        /// <summary>
        /// ALARM_TIME and SYNC_DELAY_TIME are parsed as UInt16, so text that is negative or above
        /// 65535 throws during loading.
        /// </summary>
        public UInt16 SYNC_DELAY_TIME = 1;

        public int CountTimeTest = 0;

        public string PathPlaylistsCRM = "";

        /// <summary>
        /// Read with Convert.ToSingle and written with ToString, both under the current culture, so
        /// the decimal separator in the file follows that culture.
        /// </summary>
        public float FPGArpmCoeff = 2.24f;

        /// <summary>
        /// Serves as the Shift-found flag: it is set to false when a Shift element is read. It is
        /// therefore still true after construction only if the file lacked Shift when loaded.
        /// </summary>
        public bool CreateShift = true;
        /// <summary>
        /// Default block device; media.blkdev in the global config replaces it.
        /// </summary>
        public string BLKDEV = "/dev/mmcblk0p11";

        /// <summary>
        /// Holds the inverse of RS485.getty from the global config.
        /// </summary>
        public bool Flag_GETTY = true;

        /// <summary>
        /// Taken from firmware.pic18f26. If the firmware object is missing, that access throws and
        /// the empty default remains.
        /// </summary>
        public string PathFor_Firmware_PIC = "";
        /// <summary>
        /// Brightness is parsed as Int16 from the Brightness element; 100 is written when the
        /// element is missing.
        /// </summary>
        public Int16 Brightness = 100;

        public bool ProductionTest = true;

        /// <summary>
        /// Replaced by release from the global config; its first dot-separated part becomes
        /// releaseMajorVersion.
        /// </summary>
        public string release = "0.0.0";
        public int releaseMajorVersion;
        public string deviceType = "";

        /// <summary>
        /// Set from the EmergencyStop element; true is written when the element is missing.
        /// </summary>
        public bool EmergencyStop = true;

        /// <summary>
        /// On Linux (windows_OR_linux false), starts bash -c sync to flush file buffers to storage
        /// and returns without waiting for the process to end. On Windows it does nothing.
        /// </summary>
        void Fsync()
        {
            if (windows_OR_linux == false)
            {
                Process comm = new Process();
                comm.StartInfo.FileName = "/bin/bash";
                comm.StartInfo.Arguments = "-c \" sync \"";
                comm.StartInfo.UseShellExecute = false;
                comm.StartInfo.RedirectStandardOutput = true;
                comm.Start();
            } 
        }

        /// <summary>
        /// path is the directory holding setting.xml and needs a trailing separator, since it is
        /// concatenated directly with the file name.
        /// </summary>
        public Setting(string path)
        {
            // Runs first because it sets FileGlobalConfig and the base paths that every later step
            // reads.
            ReadSetting(path);


            if (File.Exists(FileGlobalConfig))
            {
                
                try
                {

                    // Each value below has its own try. A missing JSON object (for example no
                    // media section, so media.path dereferences null) therefore skips and logs
                    // only that value and leaves the earlier value in place.
                    GlobalSettingData globalSettingData = Newtonsoft.Json.JsonConvert.DeserializeObject<GlobalSettingData>(File.ReadAllText(FileGlobalConfig));
                    try
                    {
                        if (globalSettingData.release != null)
                        {
                            release = globalSettingData.release;
                        }
                    }
                    catch
                    {
                        // Logged when reading release throws, for example when the deserialized
                        // object itself is null.
                        Console.WriteLine("Error read distro.conf = GlobalSetting.release");
                    }
                    try
                    {
                        // Takes the text before the first dot: 0.0.0 gives 0 and 3.12.1 gives 3.
                        // Non-numeric text throws and the catch sets 0. It uses release whether or
                        // not the config supplied one.
                        string[] source = release.Split(new char[] { '.' });
                        releaseMajorVersion = Convert.ToInt32(source[0]);
                    }
                    catch
                    {
                        releaseMajorVersion = 0;
                        Console.WriteLine("Error read releaseMajorVersion");
                    }

                    try
                    {
                        if (globalSettingData.deviceType != null)
                        {
                            deviceType = globalSettingData.deviceType;

                        }
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.deviceType");
                    }
                    try
                    {
                        // Has to come before the mediaCRM step below, which builds on the
                        // FilePathForMedia set here.
                        if (globalSettingData.media.path != null)
                        {
                            FilePathForMedia = globalSettingData.media.path;
                        }
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.media.path");
                    }

                    try
                    {
                        if (globalSettingData.media.mediaCRM != null)
                        {
                            // The CRM media path is the just-updated FilePathForMedia plus the
                            // sub-path: /data/media/ + crm/ gives /data/media/crm/.
                            FilePathForMediaCRM = FilePathForMedia + globalSettingData.media.mediaCRM;
                        }
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.media.mediaCRM");
                    }

                    try
                    {
                        // The CRM playlist path is built the same way, from playlists.path plus
                        // playlistsCRM, and the bare sub-path is kept in PathPlaylistsCRM.
                        if (globalSettingData.playlists != null)
                        {
                            FilePathForPlaylist = globalSettingData.playlists.path;
                            FilePathForPlaylistCRM = globalSettingData.playlists.path + globalSettingData.playlists.playlistsCRM;
                            PathPlaylistsCRM = globalSettingData.playlists.playlistsCRM;
                        }
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.playlists.path");
                    }

                    try
                    {
                        if (globalSettingData.Settings.path != null)
                        {
                            // One Settings.path value feeds four path fields, so SettingLocal.xml
                            // and the settings, config and DB paths all point at the same
                            // directory.
                            FilePathForSettings = globalSettingData.Settings.path;
                            FilePathForSettingLocal = globalSettingData.Settings.path;
                            FilePathForDB = globalSettingData.Settings.path;
                            FilePathForConfig = globalSettingData.Settings.path;
                        }
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.Settings.path");
                    }

                    try
                    {
                        if (globalSettingData.Settings.platformToken != null)
                        {
                            // Writes into static members of Config instead of fields of this
                            // object; the serial value below goes to Config.NameDev the same way.
                            Config.TokenFile = globalSettingData.Settings.platformToken;
                        }
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.Settings.platformToken");
                    }
                    try
                    {
                        if (globalSettingData.Settings.serial != null)
                        {
                            Config.NameDev = globalSettingData.Settings.serial;
                        }
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.Settings.serial");
                    }
                    try
                    {
                        if (globalSettingData.media.mediaCRM != null)
                        {
                            // Updates the static default shared by all instances;
                            // FilePathForMediaCRM was already built above from the same sub-path.
                            mediaCRM = globalSettingData.media.mediaCRM;
                        }
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.media.mediaCRM");
                    }

                    try
                    {
                        if (globalSettingData.media.blkdev != null)
                        {
                            BLKDEV = globalSettingData.media.blkdev;
                        }
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.media.blkdev");
                    }
                    try
                    {
                        if (globalSettingData.RS485.dev != null)
                        {
                            // Overrides any PortName taken from setting.xml.
                            PortName = globalSettingData.RS485.dev;
                        }
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.RS485.dev");
                    }
                    try
                    {
                        // Inverted: getty true in the config makes Flag_GETTY false.
                        Flag_GETTY = !globalSettingData.RS485.getty;
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.RS485.getty");
                    }

                    try
                    {
                        if (globalSettingData.RS485.className != null)
                        {
                            // RS232 and MS both map to Algorithm485.MS; DEFAULT and any
                            // unrecognised name map to Algorithm485.DEFAULT. Each choice is
                            // logged.
                            switch (globalSettingData.RS485.className)
                            {
                                case @"RS232":
                                    RS485_Algoruthm = Convert.ToInt32(Algorithm485.MS);
                                    Console.WriteLine("RS485_Algoruthm = " + Algorithm485.MS.ToString());
                                    break;
                                case @"MS":
                                    RS485_Algoruthm = Convert.ToInt32(Algorithm485.MS);
                                    Console.WriteLine("RS485_Algoruthm = " + Algorithm485.MS.ToString());
                                    break;
                                case @"BMW":
                                    RS485_Algoruthm = Convert.ToInt32(Algorithm485.BMW);
                                    Console.WriteLine("RS485_Algoruthm = " + Algorithm485.BMW.ToString());
                                    break;
                                case @"CES19":
                                    RS485_Algoruthm = Convert.ToInt32(Algorithm485.CES19);
                                    Console.WriteLine("RS485_Algoruthm = " + Algorithm485.CES19.ToString());
                                    break;
                                case @"CES20":
                                    RS485_Algoruthm = Convert.ToInt32(Algorithm485.CES20);
                                    Console.WriteLine("RS485_Algoruthm = " + Algorithm485.CES20.ToString());
                                    break;
                                case @"FLASH":
                                    RS485_Algoruthm = Convert.ToInt32(Algorithm485.FLASH);
                                    Console.WriteLine("RS485_Algoruthm = " + Algorithm485.FLASH.ToString());
                                    break;
                                case @"DEFAULT":
                                    RS485_Algoruthm = Convert.ToInt32(Algorithm485.DEFAULT);
                                    Console.WriteLine("RS485_Algoruthm = " + Algorithm485.DEFAULT.ToString());
                                    break;
                                default:
                                    RS485_Algoruthm = Convert.ToInt32(Algorithm485.DEFAULT);
                                    Console.WriteLine("RS485_Algoruthm = " + Algorithm485.DEFAULT.ToString());
                                    break;
                            }
                        }
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.RS485.className");
                    }
                    try
                    {
                        // Sets the static logging flag on RS232, which applies process-wide.
                        RS232.FlagLog = Convert.ToBoolean(globalSettingData.RS485.verbose);
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.RS485.verbose");
                    }

                    try
                    {
                        // A firmware object with no pic18f26 value sets this to null rather than
                        // keeping the empty default.
                        PathFor_Firmware_PIC = globalSettingData.firmware.pic18f26;
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.firmware.pic18f26");
                    }

                    try
                    {
                        // no_encrypt is inverted, so encryption stays on unless the config sets
                        // no_encrypt.
                        RS232.FlagEncript = !Convert.ToBoolean(globalSettingData.RS485.no_encrypt);
                    }
                    catch
                    {
                        Console.WriteLine("Error read distro.conf = GlobalSetting.RS485.encrypt");
                    }


                }
                catch
                {
                    // Reached when the file cannot be read or parsed as a whole; the values from
                    // setting.xml remain.
                    Console.WriteLine("Error read " + FileGlobalConfig);

                }

            }
            // Logged whether or not the global config was found.
            Console.WriteLine("RS232.FlagLog = " + RS232.FlagLog);
            Console.WriteLine("RS232.FlagEncript = " + RS232.FlagEncript);
            try
            {
                // For each wrapped path, creation errors are swallowed so that one bad or empty
                // path does not stop the rest; an empty path makes CreateDirectory throw and is
                // skipped silently.
                if (!Directory.Exists(FilePathForMedia))
                {
                    Directory.CreateDirectory(FilePathForMedia);
                }
            }
            catch
            {
            }


            if (!Directory.Exists(FilePathForRC))
            {
                Directory.CreateDirectory(FilePathForRC);
            }
            try
            {
                if (!Directory.Exists(FilePathForPlaylist))
                {
                    Directory.CreateDirectory(FilePathForPlaylist);
                }
            }
            catch
            {
            }

            try
            {
                if (!Directory.Exists(FilePathForPlaylistCRM))
                {
                    Directory.CreateDirectory(FilePathForPlaylistCRM);
                }
            }
            catch
            {
            }

            try
            {
                if (!Directory.Exists(FilePathForSettings))
                {
                    Directory.CreateDirectory(FilePathForSettings);
                }
            }
            catch
            {
            }


            try
            {
                if (!Directory.Exists(FilePathForLogo))
                {
                    Directory.CreateDirectory(FilePathForLogo);
                }
            }
            catch
            {
            }



            try
            {
                if (!Directory.Exists(FilePathForSettingLocal))
                {
                    Directory.CreateDirectory(FilePathForSettingLocal);
                }
            }
            catch
            {
            }

            try
            {
                if (!Directory.Exists(FilePathForConfig))
                {
                    Directory.CreateDirectory(FilePathForConfig);
                }
            }
            catch
            {
            }
            try
            {
                if (!Directory.Exists(FilePathForErrorConfig))
                {
                    Directory.CreateDirectory(FilePathForErrorConfig);
                }
            }
            catch
            {
            }
            try
            {
                if (!Directory.Exists(FilePathForFPGA))
                {
                    Directory.CreateDirectory(FilePathForFPGA);
                }
            }
            catch
            {
            }

            try
            {
                if (!Directory.Exists(FilePathForMediaCRM))
                {
                    Directory.CreateDirectory(FilePathForMediaCRM);
                }
            }
            catch
            {
            }
            try
            {
                if (!Directory.Exists(FilePathForConvertDiagnostic))
                {
                    Directory.CreateDirectory(FilePathForConvertDiagnostic);
                }
            }
            catch
            {
            }

            // doc is filled from the file further down. This branch only makes sure a non-empty
            // SettingLocal.xml with a setting root exists before that load.
            XmlDocument doc = new XmlDocument();
            if (!File.Exists(FilePathForSettingLocal + @"SettingLocal.xml"))
            {
                doc.CreateXmlDeclaration("1.0", "utf-8", null);
                XmlNode root = doc.CreateElement("setting");
                doc.AppendChild(root);
                SaveSetting(doc);
            }
            else
            {
                FileInfo fileSetLoc = new FileInfo(FilePathForSettingLocal + @"SettingLocal.xml");
                // A zero-length file is treated like a missing one and rewritten with an empty
                // setting root.
                if (fileSetLoc.Length == 0)
                {
                    doc.CreateXmlDeclaration("1.0", "utf-8", null);
                    XmlNode root = doc.CreateElement("setting");
                    doc.AppendChild(root);
                    SaveSetting(doc);
                }
            }
            // Each flag starts true, meaning the element has not been found yet, and the matching
            // case clears it. Every flag still true afterwards causes that element to be appended
            // with the field's current value.
            bool mode = true;
            bool autoUpdateFPGA = true;

            bool diskFreeSpaceThreshold = true;

            bool r = true;
            bool g = true;
            bool b = true;
            bool angle = true;
            bool playListName = true;
            bool portServis = true;
            bool dateUpdate = true;
            bool statisticCRM_Interval = true;

            bool shift = true;
            bool clientID = true;
            bool volume = true;

            bool FPGArpmCoeff1 = true;

            bool Local_NTP_Cient1 = true;

            bool Sector1 = true;

            // Seeds Sector from I2C_Display.Sector, which ReadSetting may have set from the linux
            // Sector entry. That value is what gets written if SettingLocal.xml has no Sector.
            Sector = I2C_Display.Sector;

            bool RPM_SET1 = true;
            bool ALARM_TIME1 = true;
            bool SYNC_DELAY_TIME1 = true;
           
            bool Brightness1 = true;
            bool ProductionTest1 = true;
            bool CountTimeTest1 = true;
            bool TimeForTest1 = true;

            bool EmergencyStop1 = true;

            try
            {
                // A conversion that throws ends the whole loop. Later elements are not read, their
                // flags stay true, and the append step adds default elements next to the unread
                // ones.
                doc.Load(FilePathForSettingLocal + @"SettingLocal.xml");
                // Elements are applied in document order, so when a name appears twice the later
                // one wins; unknown names are ignored.
                foreach (XmlNode node in doc.DocumentElement)
                {
                    switch (node.Name)
                    {
                        case "Mode":
                            mode = false;
                            ModeFile = Convert.ToByte(node.InnerText);
                            // Only the in-memory value is reset here; the file keeps the
                            // out-of-range text, so the reset repeats on every start.
                            if ((ModeFile != 0) && (ModeFile != 1) && (ModeFile != 2))
                                ModeFile = 0;
                            break;
                        case "AutoUpdateFPGA":
                            autoUpdateFPGA = false;
                            FlagAutoUpdateFPGA = Convert.ToBoolean(node.InnerText);
                            break;
                        case "DiskFreeSpaceThreshold":
                            diskFreeSpaceThreshold = false;
                            DiskFreeSpaceThreshold = Convert.ToInt64(node.InnerText);
                            break;
                        case "R":
                            r = false;
                            // Parsed in base 16: ff gives 255 and 6e gives 110, while text outside
                            // 00 to ff throws.
                            R = Convert.ToByte(node.InnerText, 16);
                            break;
                        case "G":
                            g = false;
                            G = Convert.ToByte(node.InnerText, 16);
                            break;
                        case "B":
                            b = false;
                            B = Convert.ToByte(node.InnerText, 16);
                            break;
                        case "Angle":
                            angle = false;
                            Angle = Convert.ToInt32(node.InnerText);
                            break;
                        case "PlaylistName":
                            playListName = false;
                            PlaylistName = Convert.ToString(node.InnerText);
                            break;
                        case "PortServis":
                            portServis = false;
                            PortServis = Convert.ToInt32(node.InnerText);
                            break;
                        case "DateUpdate":
                            dateUpdate = false;
                            DateUpdate = Convert.ToInt64(node.InnerText);
                            break;
                        case "StatisticCRM_Interval":
                            statisticCRM_Interval = false;
                            StatisticCRM_Interval = Convert.ToInt32(node.InnerText);
                            break;
                        case "Shift":
                            // Clears CreateShift instead of a local flag, so the Shift append
                            // below is skipped.
                            CreateShift = false;
                            Shift = Convert.ToInt32(node.InnerText);
                            break;
                        case "ClientID":
                            clientID = false;
                            ClientID = Convert.ToString(node.InnerText);
                            break;
                        case "Volume":
                            volume = false;
                            Volume = Convert.ToInt32(node.InnerText);
                            break;
                        case "FPGArpmCoeff":
                            FPGArpmCoeff1 = false;
                            FPGArpmCoeff = Convert.ToSingle(node.InnerText);
                            break;
                        case "Local_NTP_Cient":
                            Local_NTP_Cient1 = false;
                            Local_NTP_Cient = Convert.ToBoolean(node.InnerText);
                            break;
                        case "Sector":
                            Sector1 = false;
                            Sector = Convert.ToInt16(node.InnerText);
                            // Keeps the display's static sector in step with the stored value.
                            I2C_Display.Sector = Sector;
                            break;
                        case "RPM_SET":
                            RPM_SET1 = false;
                            RPM_SET = Convert.ToUInt16(node.InnerText);
                            // Out-of-range values fall back to 670 and set RPM_SET1 again, so a
                            // second RPM_SET element holding 670 is appended. On the next load
                            // that appended element comes last and is the one applied.
                            if (((RPM_SET < 500) || (RPM_SET > 1000)))
                            {
                                RPM_SET = 670;
                                RPM_SET1 = true;
                            }
                            // Engine_1.RPM gets the value both here and after the fallback append
                            // below.
                            Engine_1.RPM = RPM_SET;
                            break;
                        case "ALARM_TIME":
                            ALARM_TIME1 = false;
                            ALARM_TIME = Convert.ToUInt16(node.InnerText);
                            break;
                        case "SYNC_DELAY_TIME":
                            SYNC_DELAY_TIME1 = false;
                            SYNC_DELAY_TIME = Convert.ToUInt16(node.InnerText);
                            break;
                        case "Brightness":
                            Brightness1 = false;
                            Brightness = Convert.ToInt16(node.InnerText);
                            break;
                        case "ProductionTest":
                            ProductionTest1 = false;
                            ProductionTest = Convert.ToBoolean(node.InnerText);
                            break;
                        case "CountTimeTest":
                            CountTimeTest1 = false;
                            CountTimeTest = Convert.ToInt32(node.InnerText);
                            break;
                        case "TimeForTest":
                            TimeForTest1 = false;
                            TimeForTest = Convert.ToInt32(node.InnerText);
                            break;
                        case "EmergencyStop":
                            EmergencyStop1 = false;
                            EmergencyStop = Convert.ToBoolean(node.InnerText);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch
            {
                Console.Write("Error " + FilePathForSettingLocal + "SettingLocal.xml not found \n");
            }

            try
            {
                // The file's presence switches diagnostics on, and its content is taken as the
                // argument text.
                if (File.Exists(FilePathForConvertDiagnostic + "DiagnosticVideo"))
                {
                    DiagnosticVideo = 1;
                    ConvertVideoArg = File.ReadAllText(FilePathForConvertDiagnostic + "DiagnosticVideo");
                }
            }
            catch
            {
                // Only a read error resets this; when the file is absent, the field keeps its
                // previous value.
                DiagnosticVideo = 0;
            }

            try
            {
                // Runs on doc as loaded. If the load above failed, doc may have no root, and the
                // first append throws into the catch below.
                if (mode)
                {
                    XmlNode Mode = doc.CreateElement("Mode");
                    doc.DocumentElement.AppendChild(Mode);
                    // The appended Mode is always 0, which matches the in-memory ModeFile only
                    // while that is still 0.
                    Mode.InnerText = ((byte)0).ToString();
                    // Each append is followed by a full rewrite of the file and, on Linux, a sync
                    // process. A file missing every element is therefore written once per element
                    // plus once at the end.
                    SaveSetting(doc);
                }
                if (autoUpdateFPGA)
                {
                    XmlNode AutoUpdateFPGA = doc.CreateElement("AutoUpdateFPGA");
                    doc.DocumentElement.AppendChild(AutoUpdateFPGA);
                    AutoUpdateFPGA.InnerText = FlagAutoUpdateFPGA.ToString();
                    SaveSetting(doc);
                }
                if (diskFreeSpaceThreshold)
                {
                    XmlNode DiskFreeSpaceThreshold = doc.CreateElement("DiskFreeSpaceThreshold");
                    doc.DocumentElement.AppendChild(DiskFreeSpaceThreshold);
                    DiskFreeSpaceThreshold.InnerText = this.DiskFreeSpaceThreshold.ToString();
                    SaveSetting(doc);
                }
                if (r)
                {
                    XmlNode R = doc.CreateElement("R");
                    doc.DocumentElement.AppendChild(R);
                    // Written in hexadecimal to match the base-16 parse in the load loop.
                    R.InnerText = Convert.ToString(this.R, 16);
                    SaveSetting(doc);
                }
                if (g)
                {
                    XmlNode G = doc.CreateElement("G");
                    doc.DocumentElement.AppendChild(G);
                    G.InnerText = Convert.ToString(this.G, 16);
                    SaveSetting(doc);
                }
                if (b)
                {
                    XmlNode B = doc.CreateElement("B");
                    doc.DocumentElement.AppendChild(B);
                    B.InnerText = Convert.ToString(this.B, 16);
                    SaveSetting(doc);
                }
                if (angle)
                {
                    XmlNode Angle = doc.CreateElement("Angle");
                    doc.DocumentElement.AppendChild(Angle);
                    Angle.InnerText = Convert.ToString(this.Angle);
                    SaveSetting(doc);
                }
                if (playListName)
                {
                    XmlNode PlaylistName = doc.CreateElement("PlaylistName");
                    doc.DocumentElement.AppendChild(PlaylistName);
                    PlaylistName.InnerText = this.PlaylistName;
                    SaveSetting(doc);
                }
                if (portServis)
                {
                    XmlNode PortServis = doc.CreateElement("PortServis");
                    doc.DocumentElement.AppendChild(PortServis);
                    PortServis.InnerText = this.PortServis.ToString();
                    SaveSetting(doc);
                }
                if (dateUpdate)
                {
                    XmlNode DateUpdate = doc.CreateElement("DateUpdate");
                    doc.DocumentElement.AppendChild(DateUpdate);
                    DateUpdate.InnerText = this.DateUpdate.ToString();
                    SaveSetting(doc);
                }
                if (statisticCRM_Interval)
                {
                    XmlNode StatisticCRM_Interval = doc.CreateElement("StatisticCRM_Interval");
                    doc.DocumentElement.AppendChild(StatisticCRM_Interval);
                    StatisticCRM_Interval.InnerText = this.StatisticCRM_Interval.ToString();
                    SaveSetting(doc);
                }
                // CreateShift is the Shift-missing flag here, set in the load loop.
                if (CreateShift)
                {
                    XmlNode Shift = doc.CreateElement("Shift");
                    doc.DocumentElement.AppendChild(Shift);
                    Shift.InnerText = this.Shift.ToString();
                    SaveSetting(doc);
                }
                if (clientID)
                {
                    XmlNode ClientID = doc.CreateElement("ClientID");
                    doc.DocumentElement.AppendChild(ClientID);
                    ClientID.InnerText = this.ClientID.ToString();
                    SaveSetting(doc);
                }
                if (volume)
                {
                    XmlNode Volume = doc.CreateElement("Volume");
                    doc.DocumentElement.AppendChild(Volume);
                    Volume.InnerText = this.Volume.ToString();
                    SaveSetting(doc);
                }
                if (FPGArpmCoeff1)
                {
                    XmlNode _FPGArpmCoeff = doc.CreateElement("FPGArpmCoeff");
                    doc.DocumentElement.AppendChild(_FPGArpmCoeff);
                    // Written with the current culture's number format, matching the
                    // Convert.ToSingle read.
                    _FPGArpmCoeff.InnerText = this.FPGArpmCoeff.ToString();
                    SaveSetting(doc);
                }
                if (Local_NTP_Cient1)
                {
                    XmlNode _Local_NTP_Cient = doc.CreateElement("Local_NTP_Cient");
                    doc.DocumentElement.AppendChild(_Local_NTP_Cient);
                    _Local_NTP_Cient.InnerText = this.Local_NTP_Cient.ToString();
                    SaveSetting(doc);
                }

                if (Sector1)
                {
                    XmlNode _Sector = doc.CreateElement("Sector");
                    doc.DocumentElement.AppendChild(_Sector);
                    _Sector.InnerText = this.Sector.ToString();
                    SaveSetting(doc);
                }
                if (RPM_SET1)
                {
                    XmlNode _RPM_SET = doc.CreateElement("RPM_SET");
                    doc.DocumentElement.AppendChild(_RPM_SET);
                    _RPM_SET.InnerText = this.RPM_SET.ToString();
                    SaveSetting(doc);
                    // Keeps Engine_1.RPM in step when the value came from the default or from the
                    // range fallback.
                    Engine_1.RPM = RPM_SET;
                }
                if (ALARM_TIME1)
                {
                    XmlNode _ALARM_TIME = doc.CreateElement("ALARM_TIME");
                    doc.DocumentElement.AppendChild(_ALARM_TIME);
                    _ALARM_TIME.InnerText = this.ALARM_TIME.ToString();
                    SaveSetting(doc);
                }

                if (SYNC_DELAY_TIME1)
                {
                    XmlNode _SYNC_DELAY_TIME = doc.CreateElement("SYNC_DELAY_TIME");
                    doc.DocumentElement.AppendChild(_SYNC_DELAY_TIME);
                    _SYNC_DELAY_TIME.InnerText = this.SYNC_DELAY_TIME.ToString();
                    SaveSetting(doc);
                }

                if (Brightness1)
                {
                    XmlNode _Brightness = doc.CreateElement("Brightness");
                    doc.DocumentElement.AppendChild(_Brightness);
                    _Brightness.InnerText = this.Brightness.ToString();
                    SaveSetting(doc);
                }
                if (ProductionTest1)
                {
                    XmlNode _ProductionTest = doc.CreateElement("ProductionTest");
                    doc.DocumentElement.AppendChild(_ProductionTest);
                    _ProductionTest.InnerText = this.ProductionTest.ToString();
                    SaveSetting(doc);
                }
                if (CountTimeTest1)
                {
                    XmlNode _CountTimeTest = doc.CreateElement("CountTimeTest");
                    doc.DocumentElement.AppendChild(_CountTimeTest);
                    _CountTimeTest.InnerText = this.CountTimeTest.ToString();
                    SaveSetting(doc);
                }
                if (TimeForTest1)
                {
                    XmlNode _TimeForTest = doc.CreateElement("TimeForTest");
                    doc.DocumentElement.AppendChild(_TimeForTest);
                    _TimeForTest.InnerText = this.TimeForTest.ToString();
                    SaveSetting(doc);
                }

                if (EmergencyStop1)
                {
                    XmlNode _EmergencyStop = doc.CreateElement("EmergencyStop");
                    doc.DocumentElement.AppendChild(_EmergencyStop);
                    _EmergencyStop.InnerText = this.EmergencyStop.ToString();
                    SaveSetting(doc);
                }


                // Rewrites the file once more even when nothing was appended.
                SaveSetting(doc);
            }
            catch
            {
                // Catches failures of the appends as well as of the saves; the fields keep what
                // the load set.
                Console.Write("Error " + FilePathForSettingLocal + "SettingLocal.xml save \n");
            }
        }

        /// <summary>
        /// Overwrites SettingLocal.xml in FilePathForSettingLocal with doc, then calls Fsync.
        /// Exceptions from opening or writing the file reach the caller.
        /// </summary>
        public void SaveSetting(XmlDocument doc)
        {
            using (StreamWriter sw = new StreamWriter(FilePathForSettingLocal + @"SettingLocal.xml"))
            {
                // The using block closes the file before Fsync runs, so the sync covers the
                // finished content.
                doc.Save(sw);
                sw.Flush();
            }
            Fsync();
        }

        /// <summary>
        /// Updates one element of SettingLocal.xml by name, then rewrites the file and calls
        /// MainClass.Fsync. If no element matches, the file is rewritten unchanged, and all errors
        /// are swallowed.
        /// </summary>
        public void SaveSettingLocal(string xnodeName, string xnodeInnerText)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // Reloads from disk, so changes made through other Setting instances or by the
                // constructor are kept.
                doc.Load(FilePathForSettingLocal + @"SettingLocal.xml");
                foreach (XmlNode node in doc.DocumentElement)
                {
                    // Names are compared case-sensitively, as in the constructor's switch. Only
                    // the first match changes; since loading applies duplicates in order, a later
                    // duplicate would still win on the next start.
                    if (node.Name == xnodeName)
                    {
                        node.InnerText = xnodeInnerText;
                        break;
                    }
                }

                using (StreamWriter sw = new StreamWriter(FilePathForSettingLocal + @"SettingLocal.xml"))
                {
                    doc.Save(sw);
                    sw.Flush();
                }
                // Uses MainClass.Fsync rather than this class's Fsync.
                MainClass.Fsync();
            }
            catch (Exception)
            {
            }
        }
        

        /// <summary>
        /// Reads setting.xml from the path directory. Any error, including a missing file or a bad
        /// number, is caught and logged, and fields set before the error keep their new values.
        /// </summary>
        public void ReadSetting(string path)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path + @"setting.xml");
                foreach (XmlNode xnode in doc.DocumentElement)
                {
                    switch (xnode.Name)
                    {
                        // Has to come before the windows and linux blocks in the file, because
                        // each block checks the flag's value when it is reached; while it is
                        // unread, the default false selects the linux block.
                        case "windows_OR_linux":
                            windows_OR_linux = Convert.ToBoolean(xnode.InnerText);
                            break;
                        // Both blocks accept the same keys, except that only the linux block
                        // handles FilePathForSetHostname, Sector and FilePathForButton_WifiHost.
                        case "windows":
                            if(windows_OR_linux == true)
                            {
                                foreach (XmlNode windows in xnode.ChildNodes)
                                {
                                    switch (windows.Name)
                                    {
                                        case "FilePathForMedia":
                                            FilePathForMedia=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FilePathForRC":
                                            FilePathForRC=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FilePathForPlaylist":
                                            FilePathForPlaylist=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FilePathForSettings":
                                            FilePathForSettings=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FilePathForLogo":
                                            FilePathForLogo=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FilePathForTemp":
                                            FilePathForTemp=Convert.ToString(windows.InnerText);
                                            break;
                                        case "cmdWorkingDirectory":
                                            cmdWorkingDirectory=Convert.ToString(windows.InnerText);
                                            break;
                                        case "cmdComands":
                                            cmdComands=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FilePathForSettingLocal":
                                            FilePathForSettingLocal=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FilePathForConfig":
                                            FilePathForConfig=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FilePathForErrorConfig":
                                            FilePathForErrorConfig=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FilePathForFPGA":
                                            FilePathForFPGA=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FilePathForConvertDiagnostic":
                                            FilePathForConvertDiagnostic=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FilePathForDB":
                                            FilePathForDB=Convert.ToString(windows.InnerText);
                                            break;
                                        case "PortName":
                                            PortName=Convert.ToString(windows.InnerText);
                                            break;
                                        case "BaudRate":
                                            // Convert.ToInt32 throws on non-numeric text, which
                                            // ends reading of the whole file through the outer
                                            // catch.
                                            BaudRate=Convert.ToInt32(windows.InnerText);
                                            break;
                                        case "FileDNA_GPU":
                                            FileDNA_GPU=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FileGlobalConfig":
                                            FileGlobalConfig=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FileHWSetting":
                                            FileHWSetting=Convert.ToString(windows.InnerText);
                                            break;
                                        case "FileFWSetting":
                                            FileFWSetting=Convert.ToString(windows.InnerText);
                                            break;
                                        
                                    }	
                                }
                            }
                            break;
                        case "linux":
                            if(windows_OR_linux == false)
                            {
                                foreach (XmlNode linux in xnode.ChildNodes)
                                {
                                    switch (linux.Name)
                                    {
                                        case "FilePathForMedia":
                                            FilePathForMedia=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FilePathForRC":
                                            FilePathForRC=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FilePathForPlaylist":
                                            FilePathForPlaylist=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FilePathForSettings":
                                            FilePathForSettings=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FilePathForLogo":
                                            FilePathForLogo=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FilePathForTemp":
                                            FilePathForTemp=Convert.ToString(linux.InnerText);
                                            break;
                                        case "cmdWorkingDirectory":
                                            cmdWorkingDirectory=Convert.ToString(linux.InnerText);
                                            break;
                                        case "cmdComands":
                                            cmdComands=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FilePathForSettingLocal":
                                            FilePathForSettingLocal=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FilePathForConfig":
                                            FilePathForConfig=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FilePathForErrorConfig":
                                            FilePathForErrorConfig=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FilePathForFPGA":
                                            FilePathForFPGA=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FilePathForSetHostname":
                                            FilePathForSetHostname=Convert.ToString(linux.InnerText);
                                            break;
                                        case "Sector":
                                                // Writes directly to the static I2C_Display.Sector;
                                                // the constructor later copies it into the Sector
                                                // field.
                                                I2C_Display.Sector = Convert.ToInt16(linux.InnerText);
                                            break;
                                        case "FilePathForConvertDiagnostic":
                                            FilePathForConvertDiagnostic=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FilePathForDB":
                                            FilePathForDB=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FileHWSetting":
                                            FileHWSetting=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FileFWSetting":
                                            FileFWSetting=Convert.ToString(linux.InnerText);
                                            break;
                                        case "PortName":
                                            PortName=Convert.ToString(linux.InnerText);
                                            break;
                                        case "BaudRate":
                                            BaudRate=Convert.ToInt32(linux.InnerText);
                                            break;
                                        case "FileDNA_GPU":
                                            FileDNA_GPU=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FileGlobalConfig":
                                            FileGlobalConfig=Convert.ToString(linux.InnerText);
                                            break;
                                        case "FilePathForButton_WifiHost":
                                            FilePathForButton_WifiHost=Convert.ToString(linux.InnerText);
                                            break;
                                    }	
                                }
                            }
                            break;
                        case @"Display":
                            // Only the I2CName and I2CAddress children are used; other children
                            // are ignored.
                            foreach(XmlNode DISPLAY in xnode.ChildNodes)
                            {
                                if(DISPLAY.Name==@"I2CName")
                                {
                                    I2CName=Convert.ToString(DISPLAY.InnerText);
                                }
                                if(DISPLAY.Name==@"I2CAddress")
                                {
                                    // Parsed in base 16, so the text 0x17 is also accepted and
                                    // gives the same 23.
                                    I2CAddress=Convert.ToInt32(DISPLAY.InnerText,16);
                                }
                            }
                            break;
                        case @"CRM":
                            // These CRM paths are replaced later in the constructor when the
                            // global config has playlists or media.mediaCRM.
                            foreach(XmlNode CRM in xnode.ChildNodes)
                            {
                                if(CRM.Name==@"FilePathForPlaylist")
                                {
                                    FilePathForPlaylistCRM=Convert.ToString(CRM.InnerText);
                                }
                                if(CRM.Name==@"cmdComands")
                                {
                                    cmdCRM=Convert.ToString(CRM.InnerText);
                                }
                                if(CRM.Name==@"FilePathForMedia")
                                {
                                    FilePathForMediaCRM=Convert.ToString(CRM.InnerText);
                                }
                            }
                            break;
                        case @"IR":
                            // Only cmdComands is read from the IR block.
                            foreach(XmlNode IR in xnode.ChildNodes)
                            {
                                if(IR.Name==@"cmdComands")
                                {
                                    cmdIR=Convert.ToString(IR.InnerText);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch
            {
                // The message names a missing file, but any exception during parsing also lands
                // here.
                Console.Write("Error setting.xml not found \n");
            }
        }
        /// <summary>
        /// Rereads SettingLocal.xml on every call, so a PlaylistName changed on disk through
        /// SaveSettingLocal is picked up.
        /// </summary>
        public string GetPlaylistName()
        {
            try
            {
                XmlDocument doc2 = new XmlDocument();
                doc2.Load(FilePathForSettingLocal + @"SettingLocal.xml");
                foreach (XmlNode xnode in doc2.DocumentElement)
                {
                    string test = xnode.Name;
                    if (test == "PlaylistName")
                    {
                        // With several PlaylistName elements, the last one wins, the same as in
                        // the constructor.
                        PlaylistName = Convert.ToString(xnode.InnerText);
                    }
                }
            }
            catch
            {
                Console.Write("Error " + FilePathForSettingLocal + "SettingLocal.xml not found \n");
            }
            // If the file cannot be read, this returns the cached value from construction or from
            // the last successful call.
            return PlaylistName;
        }

    }


}
