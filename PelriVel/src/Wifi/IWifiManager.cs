/*
 * Top-level Wi-Fi control: it exposes the saved network list, IP, VLAN and proxy settings, the MAC
 * address and the default interface name. It switches between station and hotspot modes and raises
 * events around mode and proxy changes. Most members mirror IWifiSystemProvider, which suggests
 * the manager layers events, change tracking and backup on top of it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelriVel.Services;

namespace PelriVel.Wifi
{
    /// <summary>
    /// Both interfaces are inherited, so any IWifiManager can be used wherever only the current
    /// mode is needed, and it is set up through the initializable contract.
    /// </summary>
    public interface IWifiManager : IWifiModeProvider, IInitializable
    {
        IWifiConfig Config
        {
            get;
        }

        IpSettingsConfig IpSettings
        {
            get;
        }

        VlanConfig VlanSettings
        {
            get;
        }

        ProxyConfig ProxySettings
        {
            get;
        }

        /// <summary>
        /// Lets callers see that a mode switch is under way before acting on network state.
        /// </summary>
        bool IsChangingMode
        {
            get;
        }

        string MacAddress
        {
            get;
        }

        string DefaultInterfaceName
        {
            get;
        }

        event EventHandler ModeChangedEvent;

        /// <summary>
        /// Handlers receive the new proxy settings directly as the event argument.
        /// </summary>
        event EventHandler<ProxyConfig> ProxySettingsChangedEvent;

        /// <summary>
        /// Carries the target mode and, going by the names, fires as a switch begins, while
        /// ModeChangedEvent carries no data and marks its end.
        /// </summary>
        event EventHandler<WifiMode> ModeChangingEvent;

        INetworkConfig GetCurrentNetwork();
        List<string> GetAvailableNetworkNames();
        void AddNetwork(INetworkConfig network);
        void RemoveNetwork(INetworkConfig network);
        void SelectNetwork(INetworkConfig network);

        void SaveNetworkConfig();

        void ReloadConfig();
        /// <summary>
        /// RecoverConfig and BackupConfig take a caller-chosen path, so backup and restore must use
        /// the same location.
        /// </summary>
        void RecoverConfig(string backupPath);
        void BackupConfig(string backupPath);

        Task SetMode(WifiMode mode);

        void SaveIpSettings(IpSettingsConfig ipSettings);
        void SaveVlanSettings(VlanConfig vlanSettings);
        void SaveProxySettings(ProxyConfig proxySettings);
        /// <summary>
        /// The delay sets how long to wait for scan results before reading them;
        /// GetAvailableNetworkNames returns the names found.
        /// </summary>
        Task UpdateAvailableNetworks(TimeSpan scanResultsDelay);
    }

    public interface IWifiModeProvider
    {
        WifiMode Mode { get; }
    }

    public enum WifiMode
    {
        Station,
        Hotspot
    }
}
