using System.Threading;

namespace CyvoLin
{
    /// <summary>
    /// Flag-based lock that polls every 1 ms. It does nothing when SettingLocal.windows_OR_linux is
    /// true.
    /// </summary>
    class My_Mutex
    {
        bool FlagMitex;
        public static Mutex MutexWait = new Mutex();
        public My_Mutex() { }
        public void WaitOne(int TimeMilisec) 
        {
            if (!MainClass.SettingLocal.windows_OR_linux)
            {
                if (FlagMitex)
                {
                    while (FlagMitex)
                    {
                        Thread.Sleep(1);
                        // With a positive timeout, each 1 ms poll counts down once, and the flag
                        // is forced free at zero. A timeout of -1 waits until another caller
                        // releases it.
                        if (TimeMilisec > 0)
                        {
                            TimeMilisec--;
                            if (TimeMilisec == 0)
                                FlagMitex = false;
                        }
                    }
                }
                else
                {
                    // Not taken: the flag is claimed at once and the method returns.
                    FlagMitex = true;
                    return;
                }
            }
            // After any wait, the flag is left cleared rather than claimed by this caller.
            FlagMitex = false;
        }
        public void WaitOne()
        {
            if (!MainClass.SettingLocal.windows_OR_linux)
            {
                if (FlagMitex)
                { WaitOne(-1); }
                else
                    FlagMitex = true;
            }
        }
        public void ReleaseMutex() { FlagMitex = false; }
    }
}
