/*
 * Immutable JSON payload with a list of RPM values and the current RPM; the list is stored as
 * given and may be null.
 */
namespace PelriVel.Webpage
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    public class ServiceDeviceRpm
    {
        public ServiceDeviceRpm(IReadOnlyList<int> rpm, int currentRpm)
        {
            this.Rpm = rpm;
            this.CurrentRpm = currentRpm;
        }

        [JsonProperty("rpm")]
        public IReadOnlyList<int> Rpm { get; }
        
        [JsonProperty("currentRpm")]
        public int CurrentRpm { get; }
    }
}
