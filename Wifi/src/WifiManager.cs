/*
 * Facade over an IWifiSystemProvider that adds the state the rest of the program reads: cached IP,
 * VLAN and proxy settings, network names gathered across scans, and mode-change flags and events.
 * Initialize must run first, because it initialises the provider and loads the settings that the
 * Save methods compare against. Mode switches are serialised by an AsyncLock passed in from
 * outside, so other callers can share it. Adding or removing a network edits the provider's Config
 * and then saves it through the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using TimeQueue;

namespace Wifi
{
    using PelriVel;
    using PelriVel.Services;
    using PelriVel.Wifi;

    public class WifiManager : IWifiManager, IWifiModeProvider, IInitializable
    {
        private readonly AsyncLock _setWifiModeLock;
        private readonly TimeQueue<string> _networkTimeQueue;
        
        public IWifiConfig Config => WifiProvider.Config;
        public WifiMode Mode => WifiProvider.Mode;
        public string MacAddress => WifiProvider.MacAddress;
        public string DefaultInterfaceName => WifiProvider.Interface;

        public IWifiSystemProvider WifiProvider { get; }
        public VlanConfig VlanSettings { get; private set; }
        public IpSettingsConfig IpSettings { get; private set; }
        public ProxyConfig ProxySettings { get; private set; }
        public bool IsChangingMode { get; private set; }
        
        public event EventHandler ModeChangedEvent;
        public event EventHandler<WifiMode> ModeChangingEvent;
        public event EventHandler<ProxyConfig> ProxySettingsChangedEvent;

        public WifiManager(IWifiSystemProvider provider, AsyncLock setWifiModeLock, WifiManagerConfig config)
        {
            WifiProvider = provider;
            _setWifiModeLock = setWifiModeLock;
            // Names seen in scans accumulate here. The queue is built with NetworkSaveInterval,
            // and every access is made under a lock on the queue itself.
            _networkTimeQueue = new TimeQueue<string>(config.NetworkSaveInterval);
        }

        public async Task Initialize()
        {
            var result = await WifiProvider.Initialize().ConfigureAwait(false);
            IpSettings = WifiProvider.LoadIpSettings();
            VlanSettings = WifiProvider.LoadVlanSettings();
            ProxySettings = WifiProvider.LoadProxySettings();
            // Subscribers get the loaded proxy settings once here, even when they are null. Later
            // events fire only when SaveProxySettings sees a change.
            ProxySettingsChangedEvent?.Invoke(this, ProxySettings);

            // Settings are loaded whatever the provider reports, so a failed initialise is only
            // logged.
            if (!result)
            {
                Logger.Error("Can't initialize WiFi manager");
            }
        }

        public async Task SetMode(WifiMode mode)
        {
            using (await _setWifiModeLock.LockAsync().ConfigureAwait(false))
            {
                // The flag and the events fire only for a real change, but the provider is still
                // called; it returns at once when the mode already matches.
                var isModeChanged = Mode != mode;
                if (isModeChanged)
                {
                    IsChangingMode = true;
                    ModeChangingEvent?.Invoke(this, mode);
                }

                await WifiProvider.SetMode(mode).ConfigureAwait(false);
                if (isModeChanged)
                {
                    IsChangingMode = false;
                    ModeChangedEvent?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public INetworkConfig GetCurrentNetwork()
        {
            return WifiProvider.GetCurrentNetwork();
        }

        public void SelectNetwork(INetworkConfig network) => WifiProvider.SelectNetwork(network);

        public List<string> GetAvailableNetworkNames()
        {
            lock (_networkTimeQueue)
            {
                return _networkTimeQueue.ToList();
            }
        }

        public void AddNetwork(INetworkConfig network)
        {
            Logger.Info($"Add Wi-Fi network: {network.Ssid}");
            // Networks are keyed by SSID, so adding one with an existing SSID replaces the stored
            // entry instead of adding a second.
            var oldNetwork = Config.NetworkConfigs.FirstOrDefault(n => n.Ssid == network.Ssid);
            if (oldNetwork != null)
            {
                Config.Remove(oldNetwork);
            }

            Config.Add(network);
            SaveNetworkConfig();
        }

        public void RemoveNetwork(INetworkConfig network)
        {
            Logger.Info($"Remove Wi-Fi network: {network.Ssid}");
            Config.Remove(network);
            SaveNetworkConfig();
        }

        public async Task UpdateAvailableNetworks(TimeSpan scanResultsDelay)
        {
            var currentNetworks = await WifiProvider.GetAvailableNetworks(scanResultsDelay).ConfigureAwait(false);
            lock (_networkTimeQueue)
            {
                // Update runs before the current names are copied. The set then blocks both names
                // already queued and repeats within this scan: a queue holding "A" and a scan of
                // ["A", " B", "B", ""] adds only "B".
                _networkTimeQueue.Update();
                var cumulatedNetworks = new HashSet<string>(_networkTimeQueue);
                foreach (var n in currentNetworks)
                {
                    var network = n.Trim();
                    if (network.Length == 0) continue;
                    if (!cumulatedNetworks.Contains(network))
                    {
                        _networkTimeQueue.Add(network, false);
                        cumulatedNetworks.Add(network);
                    }
                }
            }
        }

        /// <summary>
        /// Each method keeps the other half of the cached pair. Changing IP settings rewrites the
        /// VLAN files with the current VLAN settings, and changing VLAN settings reuses the current
        /// IP settings.
        /// </summary>
        public void SaveIpSettings(IpSettingsConfig ipSettings) => SaveNetworkSettings(ipSettings, VlanSettings);
        public void SaveVlanSettings(VlanConfig vlanSettings) => SaveNetworkSettings(IpSettings, vlanSettings);

        public void SaveNetworkSettings(IpSettingsConfig newIpSettings, VlanConfig newVlanSettings)
        {
            Logger.Debug("Save network settings");
            // Nothing is written and systemd-networkd is not restarted unless one of the two
            // values differs. IpSettings and VlanSettings are null until Initialize has loaded
            // them.
            if (!IpSettings.Equals(newIpSettings) || !VlanSettings.Equals(newVlanSettings))
            {
                WifiProvider.SaveNetworkSettings(newIpSettings, newVlanSettings);
                IpSettings = newIpSettings;
                VlanSettings = newVlanSettings;
            }
        }

        public void SaveProxySettings(ProxyConfig newProxySettings)
        {
            Logger.Debug("Save proxy settings");
            // The static object.Equals handles null on either side, so switching to or from no
            // proxy counts as a change.
            if (!Equals(ProxySettings, newProxySettings))
            {
                WifiProvider.SaveProxySettings(newProxySettings);
                ProxySettings = newProxySettings;
                ProxySettingsChangedEvent?.Invoke(this, ProxySettings);
            }
        }

        public void SaveNetworkConfig() => WifiProvider.SaveConfig();
        public void ReloadConfig() => WifiProvider.ReloadConfig();

        public void RecoverConfig(string backupPath)
        {
            // A missing or empty backup is ignored so it cannot replace the live config. Otherwise
            // the backup is moved, not copied, over the config file and then reloaded.
            if (!System.IO.File.Exists(backupPath) || new System.IO.FileInfo(backupPath).Length == 0)
            {
                return;
            }
            
            Logger.Info("Recover wi-fi config");
            Utilities.SafeMove(backupPath, WifiProvider.ConfigPath);
            ReloadConfig();
        }

        /// <summary>
        /// The live config file is moved to the backup path rather than copied.
        /// </summary>
        public void BackupConfig(string backupPath) => Utilities.SafeMove(WifiProvider.ConfigPath, backupPath);
    }
}
