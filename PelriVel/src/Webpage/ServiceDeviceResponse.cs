/*
 * Immutable JSON response that combines a device status, an available version string and RPM data
 * under fixed lower-case keys.
 */
namespace PelriVel.Webpage
{
    using Newtonsoft.Json;

    public class ServiceDeviceResponse
    {
        public ServiceDeviceResponse(ServiceDeviceStatus device, string availableBootloaderVersion,
            ServiceDeviceRpm rpm)
        {
            this.Device = device;
            this.AvailableBootloaderVersion = availableBootloaderVersion;
            this.Rpm = rpm;
        }

        [JsonProperty("device")]
        public ServiceDeviceStatus Device { get; }
        
        /// <summary>
        /// The bootloader version is sent to the page under the key latestFirmware.
        /// </summary>
        [JsonProperty("latestFirmware")]
        public string AvailableBootloaderVersion { get; }
        
        [JsonProperty("rpm")]
        public ServiceDeviceRpm Rpm { get; }
    }
}
