/*
 * Carries a device mode for JSON output; the converter makes Newtonsoft write the enum member's
 * name rather than its number.
 */
using PelriVel.Webpage;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SettingsWebServer
{
    public class DeviceModeResponse
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public WebpageDeviceMode DeviceMode { get; }

        public DeviceModeResponse(WebpageDeviceMode deviceMode)
        {
            DeviceMode = deviceMode;
        }
    }
}
