using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelriVel.Box
{
    public interface ITimeZoneManager
    {
        /// <summary>
        /// Keyed by a string id for each zone.
        /// </summary>
        IReadOnlyDictionary<string, TimeZoneInfo> TimeZones { get; }

        /// <summary>
        /// This is a Result because reading the local zone can fail.
        /// </summary>
        Result<TimeZoneInfo> LocalTimeZone { get; }

        Task<Result> SetTimeZone(TimeZoneInfo timeZone);

        /// <summary>
        /// Returns a failed Result when the last sync date cannot be read.
        /// </summary>
        Task<Result<DateTime>> GetLastSyncDate();

        Task<Result> SyncDate();

        string GetTimeZoneDisplayName(TimeZoneInfo timeZone);

        DateTime GetLocalTime();

        /// <summary>
        /// Converts to the local zone, or to UTC while the local zone is unknown.
        /// </summary>
        DateTime UtcDateTimeToLocal(DateTime utcDateTime);

        event EventHandler<TimeZoneInfo> TimeZoneChanged;
    }
}
