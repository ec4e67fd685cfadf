using System;
using System.Linq;

namespace CyvoLin
{
    /// <summary>
    /// Clock sync: from the network time service (NTP, read back with timedatectl) or from the
    /// time frames of the RS485 master.
    /// </summary>
    public class TimeSyncClient
    {
        /// <summary>
        /// Time frames collected from the RS485 master before the clock is set.
        /// </summary>
        public const int CountSync485 = 5;
        public static int CountSyncEvent = 0;
        public static bool FlagBuzy485 = false;
        public static bool FlagBuzyNTP = false;
        public static bool FlagNTPSync = false;
        public static bool SetTime485 = false;
        public static bool SetTimeNTP = false;
        public static bool TimeNTP = false;

        /// <summary>
        /// True when the system clock is synchronised by NTP.
        /// </summary>
        public bool SyncTime()
        {
            FlagBuzyNTP = true;
            SetTimeNTP = MainClass.Check_NetworkNTPClien();
            TimeNTP = SetTimeNTP;
            FlagBuzyNTP = false;
            return SetTimeNTP;
        }

        /// <summary>
        /// Sets the system clock from the mean offset of the first CountSync485 frames. SetTime485
        /// stays true only when the clock was set; FlagBuzy485 stays set until the next round.
        /// </summary>
        public static void SyncSetTime485(TimeSpan[] Delta)
        {
            FlagBuzy485 = true;
            double Offset = Delta.Take(CountSync485).Average(d => d.TotalMilliseconds);
            DateTime Time = DateTime.UtcNow.AddMilliseconds(-Offset);
            string Answer = MainClass.BIN_BASH_STDOUT("/usr/bin/timedatectl set-time '" + Time.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss") + "' 2>&1").ToString().Trim();
            SetTime485 = Answer == "";
            Console.WriteLine("SyncSetTime485 offset = " + Offset + " ms " + (SetTime485 ? "OK" : Answer));
        }
    }
}
