/*
 * Passes power queries and commands to the wall manager for the power schedule, but refuses power
 * changes while the emergency stop is active.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Box;
using PelriVel.PowerManagement;

namespace Box
{
    public sealed class SchedulePowerManagerFacade : IDevicePowerManager
    {
        public IWallManager WallManager { get; }

        public SchedulePowerManagerFacade(IWallManager wallManager) => WallManager = wallManager;

        public PowerAction LastPowerAction => WallManager.LastPowerAction;

        public bool GetDevicePower(string deviceSerialNumber) => WallManager.GetDevicePower(deviceSerialNumber);

        public Task SetDevicePower(bool isPowerOn, IEnumerable<string>? deviceSerialNumbers = null)
        {
            // While the emergency stop is active, the request is logged and dropped and a
            // completed task is returned, so callers see no failure.
            if (WallManager.CachedEmergencyStopActivated)
            {
                Logger.Info("Can't set device power from schedule while emergency stop is active");
                return Task.CompletedTask;
            }

            return WallManager.SetDevicePower(isPowerOn, deviceSerialNumbers);
        }
    }
}
