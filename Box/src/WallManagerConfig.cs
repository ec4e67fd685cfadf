/*
 * Holds the device type and core polling interval that WallManager reads at construction; the
 * Range attribute bounds UpdateInterval to 0.5–10 seconds when data-annotation validation runs.
 */
namespace Box
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using PelriVel;

    public class WallManagerConfig
    {
        public DeviceType DeviceType { get; set; }

        [Range(typeof(TimeSpan), "00:00:00.500", "00:00:10")]
        public TimeSpan UpdateInterval { get; private set; }

        public WallManagerConfig()
        {
        }

        public WallManagerConfig(
            DeviceType deviceType,
            TimeSpan updateInterval)
        {
            this.DeviceType = deviceType;
            this.UpdateInterval = updateInterval;
        }
    }
}
