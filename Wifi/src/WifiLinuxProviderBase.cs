/*
 * Linux logic shared by WiFi providers: it drives systemd units and wpa_cli through ITerminal and
 * stores the wpa_supplicant config, the systemd-networkd IP and VLAN files and a JSON proxy file.
 * A derived class's Initialize must set Interface, ConfigPath, _wpaClientString and
 * _ipSettingsPath before any other method is used, because every command and path is built from
 * them. Mode holds the last mode switched to and decides whether config changes are pushed to the
 * running wpa_supplicant. _configLockObject guards the WiFi config file and _ipSettingsLockObject
 * guards the network files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Wifi
{
    using PelriVel;
    using PelriVel.Wifi;

    public abstract class WifiLinuxProviderBase : IWifiSystemProvider
    {
        private readonly WifiManagerConfig _wifiConfig;      
        protected string _wpaClientString;
        protected string _ipSettingsPath;

        public IWpaClient WpaClient { get; }
        public ITerminal Terminal { get; }
        public IInterfaceInfoParser InterfaceInfoParser { get; }
        public IInterfaceNameParser InterfaceNameParser { get; }

        public WifiMode Mode { get; protected set; }
        public string Interface { get; protected set; }
        public string MacAddress { get; protected set; }
        public string ConfigPath { get; protected set; }
        public string PlatformHostname { get; protected set; }
        public IWifiConfig Config { get; protected set; }
        
        /// <summary>
        /// Fixed systemd-networkd locations for the VLAN device and its network.
        /// SaveNetworkSettings writes both when VLAN is enabled and deletes both otherwise.
        /// </summary>
        protected string _vlanNetdevPath = "/lib/systemd/network/vlan.netdev";
        protected string _vlanNetworkPath = "/lib/systemd/network/vlan.network";

        protected readonly object _configLockObject = new object();
        private readonly object _ipSettingsLockObject = new object();
        private readonly IpSettingsConverter _ipSettingsConverter = new IpSettingsConverter();

        protected WifiLinuxProviderBase(ITerminal terminal, IWpaClient wpaClient, IInterfaceInfoParser interfaceInfoParser,
            IInterfaceNameParser interfaceNameParser, WifiManagerConfig config)
        {
            Terminal = terminal;
            _wifiConfig = config;
            WpaClient = wpaClient;
            InterfaceInfoParser = interfaceInfoParser;
            InterfaceNameParser = interfaceNameParser;
            // Only the host part of PlatformUrl is kept, and the Uri constructor throws if the URL
            // is not absolute.
            PlatformHostname = new Uri(config.PlatformUrl).Host;
        }

        public abstract Task<bool> Initialize();

        protected string GetMacAddress()
        {
            var path = "/sys/class/net/" + Interface + "/address";
            // Reads the kernel's sysfs entry for the interface; Trim drops the trailing newline.
            return System.IO.File.ReadAllText(path).Trim();
        }

        protected virtual WifiMode GetWifiMode()
        {
            // The hotspot unit takes priority: if it is active the mode is Hotspot. Otherwise the
            // station unit is restarted when it is not active, so this check can change system
            // state, and the mode is reported as Station.
            var wpaHotspotStatus = Terminal.Execute("systemctl is-active wpa_supplicant-hotspot@wlan0");
            if (wpaHotspotStatus.Output == "active")
            {
                return WifiMode.Hotspot;
            }
            else
            {
                var wpaStatus = Terminal.Execute("systemctl is-active wpa_supplicant@wlan0");
                if (wpaStatus.Output != "active")
                {
                    Terminal.Execute("systemctl restart wpa_supplicant@wlan0");
                }

                return WifiMode.Station;
            }
        }

        public async Task SetMode(WifiMode mode)
        {
            if (Mode == mode) return;
            Logger.Debug($"Set WiFi mode {mode}");
            // The derived-class hook runs before any unit is stopped, so a hook that waits delays
            // the whole switch.
            await OnSettingMode(mode).ConfigureAwait(false);

            switch (mode)
            {
                case WifiMode.Station:
                    Terminal.Execute("systemctl stop wpa_supplicant-hotspot@wlan0");
                    Terminal.Execute("systemctl restart wpa_supplicant@wlan0");
                    break;
                case WifiMode.Hotspot:
                    Terminal.Execute("systemctl stop wpa_supplicant@wlan0");
                    Terminal.Execute("systemctl restart wpa_supplicant-hotspot@wlan0");
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unknown WifiMode value: {mode}");
            }

            // Polls once per second until wpa_supplicant reports completion and the interface is
            // Configured, or until WifiConnectTimeout passes; a 30-second timeout allows about 30
            // checks. Completion is latched, so the WPA state is not queried again once it is
            // reached. Mode is updated whether or not the wait succeeded.
            var startTime = Utilities.UtcTime;
            var isWpaProcessComplete = false;
            while (Utilities.UtcTime - startTime < _wifiConfig.WifiConnectTimeout)
            {
                if (!isWpaProcessComplete)
                    isWpaProcessComplete = GetWpaState().IsWpaProcessCompleted();
                if (isWpaProcessComplete && IsInterfaceOk(Interface))
                    break;
                await Task.Delay(1000).ConfigureAwait(false);
            }

            Mode = mode;
        }

        protected abstract WpaState GetWpaState();
        protected abstract Task OnSettingMode(WifiMode mode);

        protected bool IsInterfaceOk(string interfaceName)
        {
            // A null interface info counts as not configured.
            return InterfaceInfoParser.GetInterfaceInfo(interfaceName, true)?.State == InterfaceState.Configured;
        }

        public virtual async Task<List<string>> GetAvailableNetworks(TimeSpan scanResultsDelay)
        {
            Terminal.Execute($"{_wpaClientString} scan");
            await Task.Delay(scanResultsDelay).ConfigureAwait(false);
            // scan_results begins with a header line, which Skip(1) drops, and the SSID is the
            // last tab-separated column. A trailing newline in the output yields an empty string,
            // which WifiManager trims and ignores.
            var networks = Terminal.Execute($"{_wpaClientString} scan_results")
                .Output.Split('\n')
                .Skip(1)
                .Select(line => line.Split('\t').Last()).ToList();

            return networks;
        }

        public abstract INetworkConfig GetCurrentNetwork();

        public void SaveConfig()
        {
            lock (_configLockObject)
            {
                // Serialised while the lock is held; the wpa_supplicant reconfigure runs after the
                // lock is released.
                Utilities.Save(ConfigPath, Config.Serialize(_wifiConfig.EnableWifiNMode));
            }

            ReconfigureWpaSupplicantIfNeeded();
        }

        public void SaveNetworkSettings(IpSettingsConfig ipSettings, VlanConfig vlanSettings)
        {
            lock (_ipSettingsLockObject)
            {
                // The main network file is told whether VLAN is enabled, and the VLAN files are
                // then written or removed to match.
                Utilities.Save(_ipSettingsPath, _ipSettingsConverter.Serialize(ipSettings, vlanSettings.IsEnabled));
                if (vlanSettings.IsEnabled)
                {
                    Utilities.SafeSave(_vlanNetdevPath, _ipSettingsConverter.SerializeVlanNetdev(vlanSettings));
                    Utilities.SafeSave(_vlanNetworkPath, _ipSettingsConverter.SerializeVlanNetwork(ipSettings));
                }
                else
                {
                    Utilities.SafeDelete(_vlanNetdevPath);
                    Utilities.SafeDelete(_vlanNetworkPath);
                }
            }

            // systemd-networkd is restarted after the lock is released so the new files take
            // effect.
            Terminal.Execute("systemctl restart systemd-networkd");
        }

        /// <summary>
        /// Any read or parse failure, including a missing file, yields the DHCP configuration.
        /// </summary>
        public IpSettingsConfig LoadIpSettings()
        {
            try
            {
                lock (_ipSettingsLockObject)
                {
                    return _ipSettingsConverter.Parse(System.IO.File.ReadAllText(_ipSettingsPath));
                }
            }
            catch (Exception ex)
            {
                Logger.Warn($"Can't load IP settings: {Utilities.GetMessage(ex)}");
                return IpSettingsConfig.DhcpConfig;
            }
        }

        public VlanConfig LoadVlanSettings()
        {
            try
            {
                lock (_ipSettingsLockObject)
                {
                    // A missing netdev file means VLAN is off and gives the default VLAN config;
                    // parse errors give the same result.
                    if (System.IO.File.Exists(_vlanNetdevPath))
                    {
                        return _ipSettingsConverter.ParseVlanSettings(System.IO.File.ReadAllText(_vlanNetdevPath));
                    }

                    return VlanConfig.DefaultConfig;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn($"Can't load VLAN settings: {Utilities.GetMessage(ex)}");
                return VlanConfig.DefaultConfig;
            }
        }

        public void SaveProxySettings(ProxyConfig proxySettings)
        {
            var path = _wifiConfig.ProxyFilePath;
            // A null proxy config deletes the file, and LoadProxySettings then returns null, so
            // null round-trips as no proxy.
            if (proxySettings is null)
            {
                Utilities.SafeDelete(path);
            }
            else
            {
                var text = Utilities.SerializeJson(proxySettings);
                Utilities.Save(path, text);
            }
        }

        public ProxyConfig LoadProxySettings()
        {
            var path = _wifiConfig.ProxyFilePath;
            // Returns null both when the file is absent and when it cannot be parsed.
            if (!System.IO.File.Exists(path)) return null;
            try
            {
                var text = System.IO.File.ReadAllText(path);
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
            // A failed parse leaves Config as it was and skips the wpa_supplicant reconfigure.
            var success = WifiConfig.TryParse(System.IO.File.ReadAllText(ConfigPath), out var w);
            if (!success) return;
            Config = w;
            ReconfigureWpaSupplicantIfNeeded();
        }

        private void ReconfigureWpaSupplicantIfNeeded()
        {
            // Only in station mode is the running wpa_supplicant told to reread its config file
            // and then reassociate.
            if (Mode == WifiMode.Station)
            {
                Terminal.Execute($"{_wpaClientString} reconfigure");
                Terminal.Execute($"{_wpaClientString} reassociate");
            }
        }

        public abstract void SelectNetwork(INetworkConfig network);
    }
}
