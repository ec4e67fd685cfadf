using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelriVel.Wifi
{
    /// <summary>
    /// Lower-level Wi-Fi access: config path, interface, MAC, mode switching, network selection,
    /// scanning, and saving and loading the IP, VLAN and proxy settings.
    /// </summary>
    public interface IWifiSystemProvider
    {
        string ConfigPath { get; }
        string Interface { get; }
        IWifiConfig Config { get; }
        WifiMode Mode { get; }
        string MacAddress { get; }

        /// <summary>
        /// Returns a bool, so callers can detect whether startup succeeded and not just wait for it
        /// to finish.
        /// </summary>
        Task<bool> Initialize();

        Task SetMode(WifiMode mode);
        INetworkConfig GetCurrentNetwork();
        void SelectNetwork(INetworkConfig network);
        Task<List<string>> GetAvailableNetworks(TimeSpan scanResultsDelay);
        void SaveConfig();
        void ReloadConfig();
        /// <summary>
        /// IP and VLAN settings are saved in one call but loaded separately, so saving either one
        /// needs both values.
        /// </summary>
        void SaveNetworkSettings(IpSettingsConfig ipSettings, VlanConfig vlanSettings);
        IpSettingsConfig LoadIpSettings();
        VlanConfig LoadVlanSettings();
        void SaveProxySettings(ProxyConfig proxySettings);
        ProxyConfig LoadProxySettings();
    }
}
