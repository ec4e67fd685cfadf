using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace CyvoLin
{
    /// <summary>
    /// Wall configuration with the status of each device on the wall's bus.
    /// </summary>
    public class ConfigWall
    {
        /// <summary>
        /// This is a value type held in an array. Changes must go through DeviceStatus[i], because
        /// a copy taken by foreach does not write back.
        /// </summary>
        public struct StructStatus
        {
            public string Name;
            /// <summary>
            /// Bit 0 Eragon answered, 1 PIC answered, 2 motor on, 3 power on, 4 sync, 5 bootloader.
            /// </summary>
            public int Status;
            public string VersionPIC;
            public List<ushort> ErrEragon;
            public List<ushort> ErrPIC;
        }

        public string Name = "";
        public int Width;
        public int Height;
        public StructStatus[] DeviceStatus = new StructStatus[0];
    }

    public class WallClass
    {
        public ConfigWall Wall = new ConfigWall();
        private string FileWall;

        /// <summary>
        /// FlagRead: load the configuration saved in the file.
        /// </summary>
        public WallClass(string PathFile, bool FlagRead)
        {
            FileWall = PathFile;
            // On a missing or unreadable file, Wall keeps the empty default configuration with no
            // devices.
            if (FlagRead && File.Exists(FileWall))
            {
                try
                {
                    Wall = GetJSON_Object(File.ReadAllText(FileWall));
                }
                catch
                {
                    Console.WriteLine("Error read " + FileWall);
                }
            }
        }

        public string GetJSON_String(ConfigWall Config)
        {
            return JsonConvert.SerializeObject(Config);
        }

        public ConfigWall GetJSON_Object(string Json)
        {
            ConfigWall Config = JsonConvert.DeserializeObject<ConfigWall>(Json);
            // Lists missing from the JSON deserialize as null and are replaced here by empty
            // lists, so readers need no null check. The assignment goes through the index because
            // StructStatus is a value type.
            for (int i = 0; i < Config.DeviceStatus.Length; i++)
            {
                Config.DeviceStatus[i].ErrEragon = Config.DeviceStatus[i].ErrEragon ?? new List<ushort>();
                Config.DeviceStatus[i].ErrPIC = Config.DeviceStatus[i].ErrPIC ?? new List<ushort>();
            }
            return Config;
        }

        public void writeWallConfig()
        {
            File.WriteAllText(FileWall, GetJSON_String(Wall));
            MainClass.Fsync();
        }
    }
}
