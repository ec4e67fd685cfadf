/*
 * StringEnumConverter makes Json.NET read and write these modes as member names, not numbers. The
 * SmartBox-only Hdmi and Stream start at 100.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceMode
    {
        Crm = 0,
        Player = 1,
        Diagnostic = 2,
        WifiHost = 3,
        Registration = 4,
        Error = 5,
        Update = 6,
        ErrorLicense = 7,
        Game = 8,
        // Specific modes for SmartBoxes
        Hdmi = 100,
        Stream = 101,
    }
}
