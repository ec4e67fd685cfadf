/*
 * IWifiSystemProvider for Windows that keeps every setting in fixed files in the working directory
 * and never touches an adapter. Mode is always Station, SetMode and SelectNetwork do nothing, the
 * current network is always null, and the MAC address is empty. A scan returns two fixed names at
 * once. The config, IP, VLAN and proxy files use the same WifiConfig, IpSettingsConverter and JSON
 * formats as the Linux provider.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Wifi
{
    using PelriVel;
    using PelriVel.Wifi;

    public class WifiWindowsProvider : IWifiSystemProvider
    {
        public IWifiConfig Config { get; private set; }
        public string MacAddress { get; private set; }
        public string PlatformHostname { get; }
        public WifiMode Mode => WifiMode.Station;
        /// <summary>
        /// The explicit implementation exposes the const ConfigPath through the interface; a public
        /// property with that name would clash with the const.
        /// </summary>
        string IWifiSystemProvider.ConfigPath => ConfigPath;

        public const string ConfigPath = "windowsWifiConfig.txt";
        public const string IpSettingsPath = "windowsIpSettings.txt";
        public const string ProxyPath = "windowsProxy.txt";
        /// <summary>
        /// Proxy settings use this fixed file name, not the ProxyFilePath from WifiManagerConfig.
        /// </summary>
        public const string ProxyFilePath = "proxy.json";
        public const string VlanNetdevPath = "vlan.netdev.txt";
        public const string VlanNetworkPath = "vlan.network.txt";

        private readonly WifiManagerConfig _wifiConfig;
        public string Interface => "";
        private readonly IpSettingsConverter _ipSettingsConverter = new IpSettingsConverter();

        public WifiWindowsProvider(WifiManagerConfig wifiConfig)
        {
            PlatformHostname = new Uri(wifiConfig.PlatformUrl).Host;
            _wifiConfig = wifiConfig;
        }
        
        public Task<bool> Initialize()
        {
            MacAddress = GetMacAddress();
            // A missing config file and an unparsable one both give an empty network list, and
            // Initialize always reports success.
            if (System.IO.File.Exists(ConfigPath))
            {
                if (WifiConfig.TryParse(System.IO.File.ReadAllText(ConfigPath), out var w))
                {
                    Config = w;
                }
                else
                {
                    Config = new WifiConfig(Array.Empty<INetworkConfig>());
                }
            }
            else
            {
                Config = new WifiConfig(Array.Empty<INetworkConfig>());
            }

            return Task.FromResult(true);
        }

        private static string GetMacAddress() => "";
        
        public Task<List<string>> GetAvailableNetworks(TimeSpan scanResultsDelay)
        {
            // Returns at once; scanResultsDelay is not used.
            return Task.FromResult(new List<string>{"Test Wifi 1", "Test Wifi 2"});
        }

        public INetworkConfig GetCurrentNetwork() => null;
        /// <summary>
        /// Written straight to the relative ConfigPath, and nothing is reloaded afterwards.
        /// </summary>
        public void SaveConfig() => System.IO.File.WriteAllText(ConfigPath, Config.Serialize(_wifiConfig.EnableWifiNMode));

        public void SelectNetwork(INetworkConfig network)
        {
            // empty
        }

        public Task SetMode(WifiMode mode) => Task.CompletedTask;
        
        public void SaveNetworkSettings(IpSettingsConfig ipSettings, VlanConfig vlanSettings)
        {
            // Same order as on Linux: the main file records whether VLAN is on, then the VLAN
            // files are written or removed. No network service is restarted.
            System.IO.File.WriteAllText(IpSettingsPath, _ipSettingsConverter.Serialize(ipSettings, vlanSettings.IsEnabled));
            if (vlanSettings.IsEnabled)
            {
                Utilities.SafeSave(VlanNetdevPath, _ipSettingsConverter.SerializeVlanNetdev(vlanSettings));
                Utilities.SafeSave(VlanNetworkPath, _ipSettingsConverter.SerializeVlanNetwork(ipSettings));
            }
            else
            {
                Utilities.SafeDelete(VlanNetdevPath);
                Utilities.SafeDelete(VlanNetworkPath);
            }
        }

        public IpSettingsConfig LoadIpSettings()
        {
            if (!System.IO.File.Exists(IpSettingsPath))
            {
                return IpSettingsConfig.DhcpConfig;
            }

            // Uses TryParse instead of catching exceptions, so content that does not parse falls
            // back to DHCP, as a missing file does.
            if (_ipSettingsConverter.TryParse(System.IO.File.ReadAllText(IpSettingsPath), out var r))
            {
                return r;
            }

            return IpSettingsConfig.DhcpConfig;
        }

        public void SaveProxySettings(ProxyConfig proxySettings)
        {
            if (proxySettings is null)
            {
                // Null deletes the file, which LoadProxySettings then reads back as null.
                Utilities.SafeDelete(ProxyFilePath);
            }
            else
            {
                var text = Utilities.SerializeJson(proxySettings);
                Utilities.Save(ProxyFilePath, text);
            }
        }

        public VlanConfig LoadVlanSettings()
        {
            try
            {
                // VLAN is treated as off when the netdev file is absent, and parse errors also
                // give the default config.
                if (System.IO.File.Exists(VlanNetdevPath))
                {
                    return _ipSettingsConverter.ParseVlanSettings(System.IO.File.ReadAllText(VlanNetdevPath));
                }

                return VlanConfig.DefaultConfig;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Can't load VLAN settings: {Utilities.GetMessage(ex)}");
                return VlanConfig.DefaultConfig;
            }
        }
        
        public ProxyConfig LoadProxySettings()
        {
            // Returns null when the file is absent or cannot be parsed.
            if (!System.IO.File.Exists(ProxyFilePath)) return null;
            try
            {
                var text = System.IO.File.ReadAllText(ProxyFilePath);
                return Utilities.DeserializeJson<ProxyConfig>(text);
            }
            catch (Exception ex)
            {
                Logger.Warn($"Can't load proxy settings: {Utilities.GetMessage(ex)}");
                return null;
            }
        }
        
        public void ReloadConfig()
        {
            // Keeps the previous Config when the file does not parse.
            var success = WifiConfig.TryParse(System.IO.File.ReadAllText(ConfigPath), out var w);
            if (success)
            {
                Config = w;
            }
        }
    }
}
