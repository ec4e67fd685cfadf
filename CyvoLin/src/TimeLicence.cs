using System;
using System.IO;

namespace CyvoLin
{
    /// <summary>
    /// Licence file of the device: start and stop time of the licence, stop time of the sync
    /// licence and of the demo licence, in Unix seconds. The file is encrypted with the device's
    /// hardware identity and names the device, so it is valid on this device only.
    /// </summary>
    public class TimeLicence
    {
        public double StartTime;
        public double StopTime;
        public double StopTimeSync;
        public double StopTimeDemo;
        /// <summary>
        /// A time was changed and the file must be written again.
        /// </summary>
        public bool FlagWrite = false;
        public static DemoFlag FlagForDemo;

        private string FileLicence;
        private string Hardware = "";
        private string Name = "";

        public TimeLicence(string PathFile)
        {
            FileLicence = PathFile;
            FlagForDemo = new DemoFlag(PathFile + "demo");
        }

        public void ReadLicence(string HW, string NameDevice)
        {
            Hardware = HW;
            Name = NameDevice;
            StartTime = StopTime = StopTimeSync = StopTimeDemo = 0;
            try
            {
                string[] Lines = MainClass.Crypto.Decrypt(File.ReadAllText(FileLicence), Hardware).Split('\n');
                if (Lines[0] == Name)
                {
                    StartTime = Convert.ToDouble(Lines[1]);
                    StopTime = Convert.ToDouble(Lines[2]);
                    StopTimeSync = Convert.ToDouble(Lines[3]);
                    StopTimeDemo = Convert.ToDouble(Lines[4]);
                }
            }
            catch
            {
                Console.WriteLine("Licence not found");
            }
        }

        public void CreateLicenceFile(string HW, string NameDevice)
        {
            Hardware = HW;
            Name = NameDevice;
            StartTime = StopTime = StopTimeSync = StopTimeDemo = 0;
            WriteLicenceFile();
        }

        public void WriteLicenceFile()
        {
            File.WriteAllText(FileLicence, MainClass.Crypto.Encrypt(Name + "\n" + StartTime + "\n" + StopTime + "\n" + StopTimeSync + "\n" + StopTimeDemo, Hardware));
            MainClass.Fsync();
            FlagWrite = false;
        }

        public void SetStartTime(double Time)
        {
            StartTime = Time;
            FlagWrite = true;
        }

        public void SetStopTime(double Time)
        {
            StopTime = Time;
            FlagWrite = true;
        }

        public void SetStopTimeSync(double Time)
        {
            StopTimeSync = Time;
            FlagWrite = true;
        }

        public void SetDemoTimeSync(double Time)
        {
            StopTimeDemo = Time;
            FlagWrite = true;
        }

        private static double Now()
        {
            return MainClass.ConvertToUnixTimestamp(DateTime.UtcNow);
        }

        public bool CheckLicenseTime()
        {
            return (Now() >= StartTime) && (Now() < StopTime);
        }

        public bool CheckLicenseTimeSync()
        {
            return Now() < StopTimeSync;
        }

        public bool CheckLicenseTimeDemo()
        {
            return Now() < StopTimeDemo;
        }

        /// <summary>
        /// Demo signing state, kept in a file: 0 media never signed at the end of a demo, 2 signing
        /// wanted (the next media scan marks the media as signed), 1 signing done.
        /// </summary>
        public class DemoFlag
        {
            private string FileFlag;

            public DemoFlag(string PathFile)
            {
                FileFlag = PathFile;
            }

            public int CheckFlagStatus()
            {
                try
                {
                    return Convert.ToInt32(File.ReadAllText(FileFlag).Trim());
                }
                catch
                {
                    return 0;
                }
            }

            public void StartDemoSign()
            {
                File.WriteAllText(FileFlag, "2");
                MainClass.Fsync();
            }

            public void SaveDemoFlags()
            {
                File.WriteAllText(FileFlag, "1");
                MainClass.Fsync();
            }
        }
    }
}
