/*
 * Hands the platform info updater to the Service base under a fixed name and run interval.
 * RunMethod returns the updater's Task<bool> as a plain Task, so its success flag is not checked
 * here.
 */
using System.Threading.Tasks;
using PelriVel.Platform;
using PelriVel.Services;

namespace PlatformService
{
    public class PlatformInfoUpdateService : Service
    {
        public IPlatformInfoUpdater PlatformInfoUpdater { get; }

        public PlatformInfoUpdateService(IPlatformInfoUpdater platformInfoUpdater,
            System.TimeSpan runInterval)
            : base("PlatformInfoUpdateService", runInterval)
        {
            PlatformInfoUpdater = platformInfoUpdater;
        }

        protected override Task RunMethod() => PlatformInfoUpdater.UpdatePlatformInfo();
    }
}
