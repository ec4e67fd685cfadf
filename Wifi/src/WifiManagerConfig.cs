/*
 * Settings for the WiFi manager and providers. The Range attributes bound NetworkSaveInterval to
 * 10 seconds through 30 minutes and WifiConnectTimeout to 1 second through 1 hour, and
 * ProxyFilePath is marked as a non-empty string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelriVel;

namespace Wifi
{
    using static PelriVel.Utilities;
    public class WifiManagerConfig
    {
        [Range(typeof(TimeSpan), "00:00:10", "00:30:00")]
        public TimeSpan NetworkSaveInterval { get; set; }
        
        [Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
        public TimeSpan WifiConnectTimeout { get; set; }
        
        public bool EnableWifiNMode { get; set; }
        public DeviceType DeviceType { get; set; }
        public string PlatformUrl { get; set; }
        [NonEmptyString] public string ProxyFilePath { get; set; }
    }
}
