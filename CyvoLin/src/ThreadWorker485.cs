using System.Threading;

namespace CyvoLin
{
    /// <summary>
    /// Wall bus poller: sends the master's time when asked (FlagSync) and asks every device of the
    /// wall for its status, once a second while FlagWorker485 is set.
    /// </summary>
    public static class ThreadWorker485
    {
        public static bool FlagWorker485 = false;
        public static bool FlagSync = false;

        public static void Worker485Start(bool Sync)
        {
            FlagSync = Sync;
            FlagWorker485 = true;
            new Thread(Worker485) { IsBackground = true }.Start();
        }

        private static void Worker485()
        {
            while (FlagWorker485)
            {
                try
                {
                    if (FlagSync)
                    {
                        FlagSync = false;
                        MainClass.RS232Port.PI_SyncTime();
                    }
                    foreach (ConfigWall.StructStatus Device in MainClass.MainWall.Wall.DeviceStatus)
                    {
                        MainClass.RS232Port.PI_Get_Device_Status(Device.Name);
                    }
                }
                catch { }
                Thread.Sleep(1000);
            }
        }
    }
}
