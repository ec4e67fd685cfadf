/*
 * Immutable description of a Wi-Fi network (SSID, security type, hidden flag) exchanged as JSON,
 * with the security type written as its enum member name.
 */
namespace PelriVel.SingleApp
{
    using PelriVel.Wifi;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public sealed class AppNetworkConfig
    {
        public AppNetworkConfig(string ssid, WifiSecurityType securityType, bool hidden)
        {
            // Values are stored as given; Required.Always on Ssid makes Newtonsoft reject a JSON
            // payload whose SSID is missing or null.
            this.Ssid = ssid;
            this.SecurityType = securityType;
            this.Hidden = hidden;
        }
        
        [JsonProperty(Required = Required.Always)]
        public string Ssid { get; }
        
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(Required = Required.Always)]
        public WifiSecurityType SecurityType { get; }
        
        public bool Hidden { get; }
    }
}
