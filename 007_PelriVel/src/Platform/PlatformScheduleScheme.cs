using System;
using Equals;
using Newtonsoft.Json;

namespace PelriVel.Platform
{
    /// <summary>
    /// Compared by value; ManualPower, ManualPowerTime and Schedule are each nullable, so two
    /// schemes with all three null are equal.
    /// </summary>
    [Equatable]
    public sealed class PlatformScheduleScheme
    {
        public PlatformScheduleScheme(bool? manualPower, DateTimeOffset? manualPowerTime, PlatformWeekScheduleScheme schedule)
        {
            ManualPower = manualPower;
            ManualPowerTime = manualPowerTime;
            Schedule = schedule;
        }

        /// <summary>
        /// Serialized as "power" and "powerOn", not by the property names.
        /// </summary>
        [JsonProperty("power")]
        public bool? ManualPower { get; }

        [JsonProperty("powerOn")]
        public DateTimeOffset? ManualPowerTime { get; }

        [JsonProperty("schedule")]
        public PlatformWeekScheduleScheme Schedule { get; }
    }
}
