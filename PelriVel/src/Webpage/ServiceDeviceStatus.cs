/*
 * Immutable JSON status of a device: update progress, bootload status as its enum name, and a
 * status message.
 */
namespace PelriVel.Webpage
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class ServiceDeviceStatus
    {
        public ServiceDeviceStatus(int updateProgress, WebpageDeviceBootloadStatus bootloadStatus,
            string statusMessage)
        {
            this.UpdateProgress = updateProgress;
            this.BootloadStatus = bootloadStatus;
            this.StatusMessage = statusMessage;
        }

        /// <summary>
        /// Progress is stored as given, with no range check.
        /// </summary>
        [JsonProperty("updateProgress")]
        public int UpdateProgress { get; }
        
        /// <summary>
        /// The key deviceStatus carries the bootload status here, matching WebpageDeviceStatus,
        /// which uses deviceState for its child-device status.
        /// </summary>
        [JsonProperty("deviceStatus")]
        [JsonConverter(typeof(StringEnumConverter))]
        public WebpageDeviceBootloadStatus BootloadStatus { get; }

        [JsonProperty("statusMessage")]
        public string StatusMessage { get; }
    }
}
