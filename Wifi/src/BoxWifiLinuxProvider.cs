/*
 * Sets up a Wi-Fi provider for a box that has both an ethernet and a wlan interface. Initialize
 * must run first: it finds both interface names, points the base class at the ethernet interface,
 * and points the wpa_supplicant config, wpa_cli and network-file paths at the wlan interface. It
 * then loads the regular and the hotspot wpa_supplicant configs. Later calls read the names and
 * the hotspot config that Initialize stored, and mode changes and network selection do nothing
 * here.
 */
using System.Threading.Tasks;
using System.Linq;
using PelriVel;
using PelriVel.Platform;
using PelriVel.Wifi;

namespace Wifi
{
    public class BoxWifiLinuxProvider : WifiLinuxProviderBase
    {
        public string EthInterface { get; private set; }
        public string WlanInterface { get; private set; }

        /// <summary>
        /// Parsed from the "-hotspot" copy of the wlan config file; GetCurrentNetwork reads it, so
        /// it is null until Initialize runs.
        /// </summary>
        private IWifiConfig _hotspotConfig;

        public BoxWifiLinuxProvider(ITerminal terminal, IWpaClient wpaClient,
            IInterfaceInfoParser interfaceInfoParser, IInterfaceNameParser interfaceNameParser,
            WifiManagerConfig config)
            : base(terminal, wpaClient, interfaceInfoParser, interfaceNameParser, config)
        {
        }


        public override Task<bool> Initialize()
        {
            // GetInterfaceName returns an empty string when no match exists, so the derived paths
            // then contain no interface name.
            EthInterface = InterfaceNameParser.GetInterfaceName("eth");
            WlanInterface = InterfaceNameParser.GetInterfaceName("wlan");

            // The base Interface is the ethernet one, while all wpa_supplicant paths below use the
            // wlan name.
            Interface = EthInterface;
            ConfigPath = "/etc/wpa_supplicant/wpa_supplicant-" + WlanInterface + ".conf";
            _wpaClientString = "/sbin/wpa_cli -i" + WlanInterface;
            _ipSettingsPath = "/lib/systemd/network/wlan.network";

            MacAddress = GetMacAddress();
            Mode = GetWifiMode();
            // Both files are read under the shared config lock; ReadAllText throws if either file
            // is absent.
            lock (_configLockObject)
            {
                string hotspotConfigPath = "/etc/wpa_supplicant/wpa_supplicant-" + WlanInterface + ".conf-hotspot";
                WifiConfig.TryParse(System.IO.File.ReadAllText(hotspotConfigPath), out WifiConfig hotspotConfig);
                _hotspotConfig = hotspotConfig;
                bool success = WifiConfig.TryParse(System.IO.File.ReadAllText(ConfigPath), out WifiConfig wpaConfig);
                Config = wpaConfig;
                // The result reflects only the main config parse; the hotspot parse result is not
                // checked.
                return Task.FromResult(success);
            }
        }

        protected override WpaState GetWpaState()
        {
            return WpaClient.GetWpaState(WlanInterface);
        }

        protected override Task OnSettingMode(WifiMode mode)
        {
            // nothing to do
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the first network of the hotspot config, or null if that config has no networks.
        /// </summary>
        public override INetworkConfig GetCurrentNetwork() => _hotspotConfig.NetworkConfigs.FirstOrDefault();

        public override void SelectNetwork(INetworkConfig network)
        {
            // nothing to do
        }
    }
}
