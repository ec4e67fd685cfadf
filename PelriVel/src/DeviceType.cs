/*
 * StringEnumConverter makes Json.NET serialize these device kinds by name instead of as 0 to 8.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceType
    {
        Solo,
        Box,
        SmartBox1,
        SmartBox6,
        SmartBox12,
        A1Cm4,
        BrowserPlayer,
        Pad,
        Player
    }
}
