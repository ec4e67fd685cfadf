/*
 * Holds the hotspot duration for BoxWallActivator, which the Range attribute limits to between one
 * second and one day.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Box
{
    public class BoxWallActivatorConfig
    {
        [Range(typeof(TimeSpan), "00:00:01", "1.00:00:00")]
        public TimeSpan HotspotTimeout { get; private set; }

        /// <summary>
        /// Leaves HotspotTimeout at zero, below the allowed range.
        /// </summary>
        public BoxWallActivatorConfig()
        {
        }

        public BoxWallActivatorConfig(TimeSpan hotspotTimeout)
        {
            HotspotTimeout = hotspotTimeout;
        }
    }
}
