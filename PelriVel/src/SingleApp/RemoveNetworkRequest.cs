/*
 * Immutable request naming the Wi-Fi SSID to remove; deserialization fails when Ssid is absent.
 */
using Newtonsoft.Json;

namespace PelriVel.SingleApp
{
    public sealed class RemoveNetworkRequest
    {
        [JsonProperty(Required = Required.Always)]
        public string Ssid { get; }

        public RemoveNetworkRequest(string ssid)
        {
            Ssid = ssid;
        }
    }
}
