/*
 * A periodic service that asks WifiManager, every ScanInterval, to rescan available networks and
 * to fetch the results after ScanResultsDelay. The config class holds both intervals with their
 * allowed ranges.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Services;
using PelriVel.Wifi;

namespace Wifi
{
    public class UpdateNetworksService : Service
    {
        public IWifiManager WifiManager { get; }
        public IConnectionStateService ConnectionStateService { get; }

        private readonly TimeSpan _scanResultsDelay;

        public UpdateNetworksService(IWifiManager wifiManager,
            IConnectionStateService connectionStateService,
            UpdateNetworkServiceConfig config) : base("UpdateNetworksService", config.ScanInterval)
        {
            WifiManager = wifiManager;
            ConnectionStateService = connectionStateService;
            _scanResultsDelay = config.ScanResultsDelay;
        }

        /// <summary>
        /// The delay is passed on each run; WifiManager does the scanning and waiting.
        /// </summary>
        protected override Task RunMethod() => WifiManager.UpdateAvailableNetworks(_scanResultsDelay);
    }

    /// <summary>
    /// The Range bounds take effect only when the config is validated with DataAnnotations:
    /// ScanResultsDelay must be 1 s to 1 min, and ScanInterval 4 s to 10 min.
    /// </summary>
    public class UpdateNetworkServiceConfig
    {
        /// <summary>
        /// Delay between scanning availble networks and fetching available networks list from wpa_supplicant.
        /// </summary>
        [Range(typeof(TimeSpan), "00:00:01", "00:01:00")]
        public TimeSpan ScanResultsDelay { get; set; }

        /// <summary>
        /// Interval between available networks scanning.
        /// </summary>
        [Range(typeof(TimeSpan), "00:00:04", "00:10:00")]
        public TimeSpan ScanInterval { get; set; }
    }
}
