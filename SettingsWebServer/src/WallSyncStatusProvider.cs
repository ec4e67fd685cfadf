/*
 * Decides whether the wall of devices counts as synchronized, based on the device type and the
 * last cached wall status.
 */
using System.Linq;

using PelriVel;
using PelriVel.Box;
using PelriVel.Webpage;

namespace SettingsWebServer
{
    public class WallSyncStatusProvider : IWallSyncStatusProvider
    {
        public IWallManager WallManager { get; }

        public IDeviceModeManager DeviceModeManager { get; }

        public IDeviceTypeProvider DeviceTypeProvider { get; }

        public WallSyncStatusProvider(IWallManager wallManager, IDeviceModeManager deviceModeManager, IDeviceTypeProvider deviceTypeProvider)
        {
            WallManager = wallManager;
            DeviceModeManager = deviceModeManager;
            DeviceTypeProvider = deviceTypeProvider;
        }

        public bool IsWallSynced()
        {
            // A Solo device has no wall, so it always counts as synced.
            if (DeviceTypeProvider.DeviceType == PelriVel.DeviceType.Solo)
            {
                return true;
            }

            var statuses = WallManager.CachedWallStatus?.DeviceStatuses;
            // A Box with no cached status, or an empty device list, also counts as synced.
            // Otherwise every device must report no errors and the same mode as this device. For
            // example, one device in Player mode while this device is in Crm makes the wall
            // unsynced.
            return statuses == null
                || statuses.Count == 0
                || statuses.All(s => !s.AreAnyErrors() && s.DeviceMode == DeviceModeManager.DeviceMode);
        }
    }
}
