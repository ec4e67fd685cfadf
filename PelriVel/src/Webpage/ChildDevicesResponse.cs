/*
 * JSON shapes for the child device overview. ChildDevicesResponse bundles device statuses,
 * firmware version, write time, emergency stop state, serial number and master box details under
 * the short JSON names in its attributes. WebpageEmergencyStopStatus says whether an emergency
 * stop is active and which devices it lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelriVel.Webpage
{
    public class ChildDevicesResponse
    {
        [JsonProperty("devices")]
        public IReadOnlyList<WebpageDeviceStatus> ChildDeviceStatuses { get; }

        [JsonProperty("latestFirmware")]
        public string AvailableBootloaderVersion { get; }

        /// <summary>
        /// The value is in seconds but goes out under the key updateTime, with no unit in the name.
        /// </summary>
        [JsonProperty("updateTime")]
        public int ExpectedWriteTimeSeconds { get; }

        [JsonProperty("emergencyMode")]
        public WebpageEmergencyStopStatus EmergencyStopStatus { get; }
        
        [JsonProperty("masterBoxInfoParams")]
        public IReadOnlyDictionary<string, string> MasterBoxInfoParams { get; }
        
        [JsonProperty("masterBoxSN")]
        public string SerialNumber { get; }
        public ChildDevicesResponse(
            IReadOnlyList<WebpageDeviceStatus> childDeviceStatuses,
            string availableBootloaderVersion,
            int expectedWriteTimeSeconds,
            WebpageEmergencyStopStatus emergencyStopStatus,
            string serialNumber,
            IReadOnlyDictionary<string,string> masterBoxInfoParams)
        {
            ChildDeviceStatuses = childDeviceStatuses;
            AvailableBootloaderVersion = availableBootloaderVersion;
            ExpectedWriteTimeSeconds = expectedWriteTimeSeconds;
            MasterBoxInfoParams = masterBoxInfoParams;
            EmergencyStopStatus = emergencyStopStatus;
            SerialNumber = serialNumber;
        }
    }

    public class WebpageEmergencyStopStatus
    {
        /// <summary>
        /// Shared inactive status whose empty list serializes as an empty emergencyDevices array.
        /// </summary>
        public static readonly WebpageEmergencyStopStatus False =
            new WebpageEmergencyStopStatus(false, System.Array.Empty<string>());
        
        [JsonProperty("isActive")]
        public bool IsActive { get; }
        
        [JsonProperty("emergencyDevices")]
        public IReadOnlyList<string> StoppedDevices { get; }
        
        public WebpageEmergencyStopStatus(bool isActive, IReadOnlyList<string> stoppedDevices)
        {
            IsActive = isActive;
            // Null device lists are replaced by an empty array, so StoppedDevices is never null
            // and serializes as [] rather than null.
            StoppedDevices = stoppedDevices ?? System.Array.Empty<string>();
        }
    }
}
