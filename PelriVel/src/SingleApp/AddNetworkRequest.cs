/*
 * Immutable request describing a Wi-Fi network to add; Json.NET fails to deserialize input missing
 * any of the four properties.
 */
using PelriVel.Wifi;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel.SingleApp
{
    public sealed class AddNetworkRequest
    {
        [JsonProperty(Required = Required.Always)]
        public string Ssid { get; }

        [JsonProperty(Required = Required.Always)]
        public string Password { get; }

        /// <summary>
        /// StringEnumConverter writes and reads the security type as its enum member name rather
        /// than its numeric value.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public WifiSecurityType SecurityType { get; }

        [JsonProperty(Required = Required.Always)]
        public bool Hidden { get; }

        public AddNetworkRequest(string ssid, string password, WifiSecurityType securityType, bool hidden)
        {
            Ssid = ssid;
            Password = password;
            SecurityType = securityType;
            Hidden = hidden;
        }
    }
}
