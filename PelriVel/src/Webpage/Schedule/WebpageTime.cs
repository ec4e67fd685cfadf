/*
 * Immutable time snapshot held as preformatted strings for date, time, last sync and time zone;
 * the sealed subclass adds the list of selectable time zones.
 */
namespace PelriVel.Webpage.Schedule
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    public class WebpageTime
    {
        public WebpageTime(string date, string time, string lastSync, string timeZone)
        {
            this.Date = date;
            this.Time = time;
            this.LastSync = lastSync;
            this.TimeZone = timeZone;
        }

        public string Date { get; }
        
        public string Time { get; }

        public string LastSync { get; }

        /// <summary>
        /// Serialized under the key utc rather than under the property name.
        /// </summary>
        [JsonProperty("utc")]
        public string TimeZone { get; }
    }

    /// <summary>
    /// Extends the base snapshot with a list of time-zone strings, which is stored as given and may
    /// be null.
    /// </summary>
    public sealed class WebpageTimeWithTimeZones : WebpageTime
    {
        public WebpageTimeWithTimeZones(string date, string time, string lastSync, string timeZone, IReadOnlyList<string> timeZones)
            : base(date, time, lastSync, timeZone)
        {
            this.TimeZones = timeZones;
        }
        
        public IReadOnlyList<string> TimeZones { get; }
    }
}
