using System.Collections.Generic;

namespace PelriVel.Wifi
{
    /// <summary>
    /// Holds the list of saved wireless networks, read-only outside the Add, Remove and Clear
    /// methods.
    /// </summary>
    public interface IWifiConfig
    {
        IReadOnlyList<INetworkConfig> NetworkConfigs { get; }

        void Add(INetworkConfig networkConfig);
        void Remove(INetworkConfig networkConfig);
        /// <summary>
        /// By default Clear keeps the service network; pass false to drop it too.
        /// </summary>
        void Clear(bool saveServiceNetwork = true);
        /// <summary>
        /// Gives the network's numeric id within this configuration.
        /// </summary>
        int GetNetworkId(INetworkConfig networkConfig);
        string Serialize(bool enableWifiNMode);
    }
}
