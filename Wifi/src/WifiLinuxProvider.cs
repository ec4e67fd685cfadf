/*
 * Linux WiFi provider that finds the wlan interface, waits for wpa_supplicant, builds the config
 * file path and the wpa_cli command prefix from the interface name, and loads the stored network
 * list. It also puts a one-shot gate on mode switching. _firstWifiScanEvent is set after the first
 * completed scan, or when the device is found already in hotspot mode. OnSettingMode awaits that
 * event, so a SetMode call made before either of these happens waits until one does.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Wifi
{
    using PelriVel;
    using PelriVel.Wifi;

    public class WifiLinuxProvider : WifiLinuxProviderBase
    {
        /// <summary>
        /// Manual-reset event that nothing here resets, so once it is set every later wait
        /// completes at once.
        /// </summary>
        private readonly AsyncManualResetEvent _firstWifiScanEvent = new AsyncManualResetEvent();

        public WifiLinuxProvider(ITerminal terminal, IWpaClient wpaClient, IInterfaceInfoParser interfaceInfoParser,
            IInterfaceNameParser interfaceNameParser, WifiManagerConfig config)
            : base(terminal, wpaClient, interfaceInfoParser, interfaceNameParser, config) { }

        public override async Task<bool> Initialize()
        {
            // Interface must be known first because the config path, the wpa_cli prefix and the
            // sysfs MAC path are all built from it.
            Interface = InterfaceNameParser.GetInterfaceName("wlan");
            await WpaClient.WaitForWpaSupplicantConnection(TimeSpan.FromSeconds(30)).ConfigureAwait(false);
            ConfigPath = $"/etc/wpa_supplicant/wpa_supplicant-{Interface}.conf";
            _wpaClientString = $"/sbin/wpa_cli -i{Interface}";
            _ipSettingsPath = "/lib/systemd/network/wlan.network";
            MacAddress = GetMacAddress();
            Mode = GetWifiMode();
            // Shares its lock with SaveConfig so the file is not read while it is being written.
            // Any read or parse exception falls back to an empty WifiConfig, and Initialize still
            // reports success.
            lock (_configLockObject)
            {
                try
                {
                    WifiConfig.TryParse(System.IO.File.ReadAllText(ConfigPath), out var config);
                    Config = config;
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Parse wpa supplicant config error: {Utilities.GetMessage(ex)}");
                    Config = new WifiConfig();
                    return true;
                }
            }
        }

        protected override WifiMode GetWifiMode()
        {
            var result = base.GetWifiMode();
            if (result == WifiMode.Hotspot)
            {
                _firstWifiScanEvent.Set();
            }

            return result;
        }

        protected override WpaState GetWpaState()
        {
            return WpaClient.GetWpaState(Interface);
        }

        protected override Task OnSettingMode(WifiMode mode)
        {
            return _firstWifiScanEvent.WaitAsync();
        }

        public override INetworkConfig GetCurrentNetwork()
        {
            var info = Terminal.Execute($"{_wpaClientString} list_networks").Output.Split('\n');
            // wpa_cli list_networks prints tab-separated id, SSID, BSSID and flags, and only the
            // active entry carries [CURRENT]; for example "0\tHome\tany\t[CURRENT]" gives the SSID
            // "Home" from column 1.
            var line = info.FirstOrDefault(l => l.Trim().EndsWith("[CURRENT]", StringComparison.Ordinal));
            if (line is null) return null;
            var columns = line.Split(new []{'\t'}, StringSplitOptions.RemoveEmptyEntries);
            var ssid = columns[1];
            // Returns null when no line is current or when that SSID is not in the stored config.
            return Config.NetworkConfigs.FirstOrDefault(n => n.Ssid == ssid);
        }

        public override void SelectNetwork(INetworkConfig network)
        {
            // The id comes from the stored config and is handed directly to wpa_cli
            // select_network.
            var networkId = Config.GetNetworkId(network);
            Logger.Info($"Select network: {network.Ssid}");
            Terminal.Execute($"{_wpaClientString} select_network {networkId}");
        }

        public override async Task<System.Collections.Generic.List<string>> GetAvailableNetworks(TimeSpan scanResultsDelay)
        {
            var networks  = await base.GetAvailableNetworks(scanResultsDelay).ConfigureAwait(false);
            _firstWifiScanEvent.Set();
            return networks;
        }
    }
}
