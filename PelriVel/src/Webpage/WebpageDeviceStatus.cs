/*
 * Immutable JSON status of one device for the web page: serial number, bootloader version, update
 * progress, bootload and device states, a message, a diagnostic-screen flag, and a list of info
 * fields. Several properties serialize under keys that differ from their C# names, so renaming a
 * property is safe, but changing a JsonProperty key changes what the page receives. Both enums
 * travel as member names rather than numbers.
 */
namespace PelriVel.Webpage
{
    using System.Collections.Generic;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public sealed class WebpageDeviceStatus
    {
        public WebpageDeviceStatus(
            string serialNumber, 
            string bootloaderVersion,
            int updateProgress,
            WebpageDeviceBootloadStatus bootloadStatus,
            ChildDeviceStatus deviceStatus,
            string statusMessage,
            bool isDiagnosticScreenOn,
            IReadOnlyList<WallDeviceInfoField> deviceInfoFields)
        {
            this.SerialNumber = serialNumber;
            this.BootloaderVersion = bootloaderVersion;
            this.UpdateProgress = updateProgress;
            this.BootloadStatus = bootloadStatus;
            this.DeviceStatus = deviceStatus;
            this.StatusMessage = statusMessage;
            this.IsDiagnosticScreenOn = isDiagnosticScreenOn;
            this.DeviceInfoFields = deviceInfoFields;
        }

        /// <summary>
        /// The serial number is sent under the key deviceName.
        /// </summary>
        [JsonProperty("deviceName")]
        public string SerialNumber { get; }

        /// <summary>
        /// The bootloader version is sent under the key firmware.
        /// </summary>
        [JsonProperty("firmware")]
        public string BootloaderVersion { get; }

        [JsonProperty("updateProgress")]
        public int UpdateProgress { get; }

        /// <summary>
        /// The bootload status uses the key deviceStatus, while the property named DeviceStatus
        /// uses deviceState; swapping the two attributes would swap the values the page reads.
        /// </summary>
        [JsonProperty("deviceStatus")]
        [JsonConverter(typeof(StringEnumConverter))]
        public WebpageDeviceBootloadStatus BootloadStatus { get; }

        [JsonProperty("statusMessage")]
        public string StatusMessage { get; }

        [JsonProperty("diagnosticScreenOn")] public bool IsDiagnosticScreenOn { get; }

        [JsonProperty("deviceState")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ChildDeviceStatus DeviceStatus { get; }

        /// <summary>
        /// Info fields are stored as given and may be null.
        /// </summary>
        [JsonProperty("deviceInfoParams")]
        public IReadOnlyList<WallDeviceInfoField> DeviceInfoFields { get; }
    }
    
    /// <summary>
    /// One row of device information: the key is serialized as param and the value as state,
    /// followed by a tooltip and a field type written as its enum name.
    /// </summary>
    public class WallDeviceInfoField
    {
        public WallDeviceInfoField(string key, string value, string tooltip, InfoPageFieldType type)
        {
            this.Key = key;
            this.Type = type;
            this.Value = value;
            this.Tooltip = tooltip;
        }
        
        [JsonProperty("param")]
        public string Key { get; }
        
        [JsonProperty("state")]
        public string Value { get; }
        
        [JsonProperty("tooltip")]
        public string Tooltip { get; }
        
        [JsonConverter(typeof(StringEnumConverter))]
        public InfoPageFieldType Type { get; }
    }
}
