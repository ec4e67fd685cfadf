/*
 * JSON payload for the box settings; the device mode is written as its enum name rather than a
 * number, and the local NTP flag goes out under the key NTP.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel.Webpage
{
    public class BoxSettingsResponse
    {
        public int Volume { get; }
        
        [JsonConverter(typeof(StringEnumConverter))]
        public WebpageDeviceMode DeviceMode { get; }

        [JsonProperty("NTP")]
        public bool IsLocalNtpClientEnabled { get; }

        public BoxSettingsResponse(int volume, bool isLocalNtpClientEnabled, WebpageDeviceMode deviceMode)
        {
            Volume = volume;
            IsLocalNtpClientEnabled = isLocalNtpClientEnabled;
            DeviceMode = deviceMode;
        }
    }
}
