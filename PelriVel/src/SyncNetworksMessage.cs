/*
 * Wraps a collection of network configs for JSON, where it is written under the key NetworksINFO.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace PelriVel
{
    public sealed class SyncNetworksMessage
    {
        [JsonProperty("NetworksINFO")]
        public IReadOnlyCollection<CoreNetworkConfig> Networks { get; }

        public SyncNetworksMessage(IReadOnlyCollection<CoreNetworkConfig> networks)
        {
            Networks = networks;
        }
    }
}
