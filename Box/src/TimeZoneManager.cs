/*
 * Tracks the device's local time zone, reading and setting it through the core service and
 * converting UTC times with it. LocalTimeZone is UTC until Initialize succeeds, and becomes a
 * failed result if the core call or the zone lookup fails. The zone list is keyed by the name from
 * GetTimeZoneDisplayName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Box;
using PelriVel.Services;

#nullable enable
namespace Box
{
    public sealed class TimeZoneManager : ITimeZoneManager, IInitializable
    {
        public ICoreService CoreService { get; }
        public IReadOnlyDictionary<string, TimeZoneInfo> TimeZones { get; }
        public Result<TimeZoneInfo> LocalTimeZone { get; private set; } = Result.Ok(TimeZoneInfo.Utc);

        public event EventHandler<TimeZoneInfo>? TimeZoneChanged;

        public TimeZoneManager(ICoreService coreService)
        {
            CoreService = coreService;
            // ToDictionary needs every generated display name to be distinct; a repeated name
            // throws here, during construction.
            TimeZones = TimeZoneInfo.GetSystemTimeZones().ToDictionary(GetTimeZoneDisplayName, t => t);
        }

        public async Task Initialize()
        {
            try
            {
                var timeZoneId = await CoreService.GetTimeZone().ConfigureAwait(false);
                // First throws when no system zone has the returned id, and the catch turns that
                // into the failed result.
                var timeZone = TimeZones.First(kvp => kvp.Value.Id == timeZoneId).Value;
                LocalTimeZone = Result.Ok(timeZone);
            }
            catch (Exception ex)
            {
                Logger.Error("Can't get time zone: " + ex.GetMessage());
                LocalTimeZone = Result.Fail<TimeZoneInfo>(ApiErrors.CoreError, "Hardware clock error");
            }
        }

        public DateTime GetLocalTime() => UtcDateTimeToLocal(Utilities.UtcTime.UtcDateTime);

        public DateTime UtcDateTimeToLocal(DateTime utcDateTime) => TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, LocalTimeZone.ValueOr(TimeZoneInfo.Utc));

        public string GetTimeZoneDisplayName(TimeZoneInfo timeZone)
        {
            // The sign is added by hand because the hh and mm TimeSpan format leaves it out: an
            // offset of minus five hours shows as (UTC -05:00), and zero shows as (UTC +00:00).
            string sign = timeZone.BaseUtcOffset < TimeSpan.Zero ? "-" : "+";
            return $"{timeZone.DisplayName} (UTC {sign}{timeZone.BaseUtcOffset:hh\':\'mm})";
        }

        public async Task<Result> SetTimeZone(TimeZoneInfo timeZone)
        {
            CoreCmdResult coreResult = await CoreService.SetTimeZone(timeZone.Id).ConfigureAwait(false);

            // Only a successful core command updates LocalTimeZone and raises TimeZoneChanged; any
            // other result leaves both unchanged.
            if (coreResult == CoreCmdResult.Ok)
            {
                LocalTimeZone = Result.Ok(timeZone);
                TimeZoneChanged?.Invoke(this, timeZone);
            }

            return coreResult.ToResult();
        }

        public async Task<Result<DateTime>> GetLastSyncDate()
        {
            (DateTime? lastSyncDateUtc, bool? localNtpEnabled) = await CoreService.GetLastSyncDate().ConfigureAwait(false);

            // With no sync date, the NTP flag picks the hint: true points to the local NTP server,
            // false to the Internet connection, and null gives a plain message, all with code
            // 1001.
            if (lastSyncDateUtc == null)
            {
                if (localNtpEnabled == true)
                {
                    return Result.Fail<DateTime>(1001, "Sync Error. Check your local NTP server settings or run it. (P3)");
                }

                if (localNtpEnabled == false)
                {
                    return Result.Fail<DateTime>(1001, "Sync Error. Check your Internet connection. (P2)");
                }

                return Result.Fail<DateTime>(1001, "Sync Error.");
            }

            return Result.Ok(lastSyncDateUtc.Value);
        }

        public async Task<Result> SyncDate() => await GetLastSyncDate().ConfigureAwait(false);
    }
}
