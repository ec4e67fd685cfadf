/*
 * Reports a hardware-error result while the wall manager's cached emergency-stop flag is set and
 * Ok otherwise, checking the flag on every read.
 */
using PelriVel;
using PelriVel.Box;

namespace Box
{
    public sealed class EmergencyStopStatusProvider : IEmergencyStopStatusProvider
    {
        /// <summary>
        /// Built once and returned as the same instance on each read while the stop is active.
        /// </summary>
        private readonly Result _emergencyStopStatus = Result.Fail(ApiErrors.HardwareError, "Emergency motor stop. Scheduled power is temporarily disabled. (P1)");

        public IWallManager WallManager { get; }

        public Result EmergencyStopStatus => WallManager.CachedEmergencyStopActivated ? _emergencyStopStatus : Result.Ok();

        public EmergencyStopStatusProvider(IWallManager wallManager) => WallManager = wallManager;
    }
}
