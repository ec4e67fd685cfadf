/*
 * Immutable JSON response describing the power mode, the weekly schedule under the key week, the
 * current time with its selectable time zones, and an error string.
 */
namespace PelriVel.Webpage.Schedule
{
    using System.Collections.Generic;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public sealed class PowerModeResponse
    {
        public PowerModeResponse(
            WebmanagerPowerMode powerMode,
            IReadOnlyList<DaySchedule> daySchedules,
            WebpageTimeWithTimeZones time,
            string error)
        {
            this.PowerMode = powerMode;
            // Schedules and time must be non-null, so the response always carries a week array and
            // a time object; only the error may be null.
            this.DaySchedules = daySchedules ?? throw new System.ArgumentNullException(nameof(daySchedules));
            this.Time = time ?? throw new System.ArgumentNullException(nameof(time));
            this.Error = error;
        }

        /// <summary>
        /// Power mode is written as its enum member name, not its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public WebmanagerPowerMode PowerMode { get; }

        [JsonProperty("week")]
        public IReadOnlyList<DaySchedule> DaySchedules { get; }

        public WebpageTimeWithTimeZones Time { get; }

        public string Error { get; }
    }
}
