using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace CyvoLin
{
    /// <summary>
    /// Firmware settings of the device model (FileFWSetting): its brightness levels with their
    /// colours and the engine speeds it allows.
    /// </summary>
    public class FWSetting
    {
        public class BrightnessValue
        {
            public int Value;
            public byte R;
            public byte G;
            public byte B;
        }

        public class FirmwareConfig
        {
            public string label = "";
            /// <summary>
            /// The entries are read as a list, so several levels may share a Value.
            /// Check_Brightness uses the first match.
            /// </summary>
            public List<BrightnessValue> Brightness = new List<BrightnessValue>();
            public List<int> Rpm = new List<int>();
        }

        public FirmwareConfig FW = new FirmwareConfig();

        public static void readAllConfig()
        {
            // The new instance is installed before the file is read. If the read fails, SettingFW
            // holds empty lists, and every check returns false instead of throwing.
            MainClass.SettingFW = new FWSetting();
            try
            {
                MainClass.SettingFW.FW = JsonConvert.DeserializeObject<FirmwareConfig>(File.ReadAllText(MainClass.SettingLocal.FileFWSetting));
            }
            catch
            {
                // A missing or malformed file is only logged, and start-up goes on with no allowed
                // speeds or levels.
                Console.WriteLine("Error read " + MainClass.SettingLocal.FileFWSetting);
            }
        }

        public string GetJSON_String(FirmwareConfig Config)
        {
            return JsonConvert.SerializeObject(Config);
        }

        public static bool Check_RPM(int RPM)
        {
            // Requires an exact match. An empty Rpm list rejects every speed.
            return MainClass.SettingFW != null && MainClass.SettingFW.FW.Rpm.Contains(RPM);
        }

        /// <summary>
        /// A brightness level of the list becomes the device's colour and brightness.
        /// </summary>
        public static bool Check_Brightness(int Percent)
        {
            if (MainClass.SettingFW == null)
            {
                return false;
            }
            // Takes the first entry whose Value equals Percent. Unknown levels leave the settings
            // untouched.
            BrightnessValue Level = MainClass.SettingFW.FW.Brightness.FirstOrDefault(b => b.Value == Percent);
            if (Level == null)
            {
                return false;
            }
            MainClass.SettingLocal.R = Level.R;
            MainClass.SettingLocal.G = Level.G;
            MainClass.SettingLocal.B = Level.B;
            // The colour and brightness are only set in memory here. Only Brightness is saved to
            // the settings file.
            MainClass.SettingLocal.Brightness = (short)Percent;
            MainClass.SettingLocal.SaveSettingLocal("Brightness", MainClass.SettingLocal.Brightness.ToString());
            return true;
        }
    }
}
