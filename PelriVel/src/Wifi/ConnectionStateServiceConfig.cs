/*
 * Holds the timing settings and platform URL for a connection-state check. Each of the three
 * durations must be between one second and one hour when validated with the range attributes. The
 * parameterless constructor leaves the durations at zero, which fails those ranges until they are
 * set.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace PelriVel.Wifi
{
    public sealed class ConnectionStateServiceConfig
    {
        /// <summary>
        /// Private setter: set through the full constructor; `Range` is checked only when the
        /// object is validated, not on assignment.
        /// </summary>
        [Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
        public TimeSpan PingTimeout { get; private set; }

        public string PlatformUrl { get; set; }

        [Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
        public TimeSpan ConnectionCheckInterval { get; private set; }

        [Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
        public TimeSpan MaxCachedStateAge { get; private set; }

        public ConnectionStateServiceConfig()
        {

        }
        public ConnectionStateServiceConfig(TimeSpan pingTimeout, string platformUrl, TimeSpan connectionCheckInterval, TimeSpan maxCachedStateAge)
        {
            PingTimeout = pingTimeout;
            PlatformUrl = platformUrl;
            ConnectionCheckInterval = connectionCheckInterval;
            MaxCachedStateAge = maxCachedStateAge;
        }
    }
}
