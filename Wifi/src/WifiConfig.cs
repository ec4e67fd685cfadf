/*
 * Holds the wpa_supplicant network list and converts it to and from config-file text. The list is
 * immutable and is replaced under a lock on each change, so readers of NetworkConfigs get a stable
 * snapshot. A network's id is its list position, and Add puts new networks at the front. TryParse
 * pulls each network={...} block out of the text, and Serialize writes a ctrl_interface line
 * followed by each network.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Text;
using System.Text.RegularExpressions;
using PelriVel;
using PelriVel.Wifi;

namespace Wifi
{
    public class WifiConfig : IWifiConfig
    {
        private ImmutableList<INetworkConfig> _networkConfigs;

        /// <summary>
        /// Returns the current immutable list, so later changes do not affect an earlier reference.
        /// </summary>
        public IReadOnlyList<INetworkConfig> NetworkConfigs => _networkConfigs;

        private readonly object _lockObject = new object();

        public WifiConfig()
        {
            _networkConfigs = ImmutableList<INetworkConfig>.Empty;
        }

        public WifiConfig(IEnumerable<INetworkConfig> networkConfigs)
        {
            _networkConfigs = networkConfigs.ToImmutableList();
        }

        public void Add(INetworkConfig networkConfig)
        {
            if (networkConfig == null)
            {
                Logger.Warn("Trying add null network to wifi config");
                return;
            }

            lock (_lockObject)
            {
                // Inserting at index 0 shifts each existing network's id from GetNetworkId up by
                // one.
                _networkConfigs = _networkConfigs.Insert(0, networkConfig);
            }
        }

        public void Remove(INetworkConfig networkConfig)
        {
            lock (_lockObject)
            {
                // Removal uses equality; a network not in the list leaves it unchanged.
                _networkConfigs = _networkConfigs.Remove(networkConfig);
            }
        }

        public void Clear(bool saveServiceNetwork = true)
        {
            lock (_lockObject)
            {
                if (saveServiceNetwork)
                {
                    // By default the service network, built from Constants with the last argument
                    // set to false, is kept as the only entry.
                    INetworkConfig serviceNetwork = new Wpa2NetworkConfig(Constants.ServiceNetworkSsid, Constants.ServiceNetworkPassword, false);
                    _networkConfigs = ImmutableList.Create(serviceNetwork);
                }
                else
                {
                    _networkConfigs = ImmutableList.Create<INetworkConfig>();
                }
            }
        }

        public static bool TryParse(string text, out WifiConfig config)
        {
            var networkConfigs = new List<INetworkConfig>();
            // The lazy match ends each block at its first '}', so "network={ssid=\"a\"}" and a
            // following block are matched separately, even across lines.
            foreach (Match match in Regex.Matches(text, "network={(.|\n|\r\n)*?}"))
            {
                if (NetworkConfig.TryParse(match.Value, out NetworkConfig networkConfig))
                {
                    networkConfigs.Add(networkConfig);
                }
            }
            config = new WifiConfig(networkConfigs);
            // Returns true for any text; blocks that NetworkConfig cannot parse are skipped, and
            // text with no blocks gives an empty config.
            return true;
        }

        public int GetNetworkId(INetworkConfig networkConfig)
        {
            // Returns -1 when the network is not in the list.
            return _networkConfigs.IndexOf(networkConfig);
        }

        public string Serialize(bool enableWifiNMode)
        {
            var content = new StringBuilder();
            content.AppendLine("ctrl_interface=DIR=/run/wpa_supplicant GROUP=root");
            foreach (var networkConfig in _networkConfigs)
            {
                content.Append(networkConfig.Serialize(enableWifiNMode));
            }
            return content.ToString();
        }
    }
}
