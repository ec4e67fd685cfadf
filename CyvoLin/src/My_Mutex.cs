/*
 * Provides a flag-based lock that is taken by spinning with 1 ms sleeps. A positive timeout
 * force-clears the flag once that many sleeps have passed. When SettingLocal.windows_OR_linux is
 * true, waiting does nothing.
 */
using System.Threading;

namespace CyvoLin
{
    class My_Mutex
    {
        bool FlagMitex;
        private readonly object FlagLock = new object();
        public static Mutex MutexWait = new Mutex();
        public My_Mutex() { }
        public void WaitOne(int TimeMilisec) 
        {
            if (!MainClass.SettingLocal.windows_OR_linux)
            {
                while (true)
                {
                    lock (FlagLock)
                    {
                        if (!FlagMitex)
                        {
                            FlagMitex = true;
                            return;
                        }
                    }
                    Thread.Sleep(1);
                    if (TimeMilisec > 0)
                    {
                        TimeMilisec--;
                        // Reaching zero clears the holder's flag, so the next pass takes it; -1
                        // never counts down and waits indefinitely.
                        if (TimeMilisec == 0)
                            FlagMitex = false;
                    }
                }
            }
            // When locking is disabled, the flag is left cleared.
            FlagMitex = false;
        }
        public void WaitOne()
        {
            if (!MainClass.SettingLocal.windows_OR_linux)
            { WaitOne(-1); }
        }
        /// <summary>
        /// Release just clears the flag, whether or not the caller holds it.
        /// </summary>
        public void ReleaseMutex() { FlagMitex = false; }
    }
}
