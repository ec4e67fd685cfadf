/*
 * Serves the schedule and clock settings page as JSON: reading and changing the power mode and day
 * schedules, and reading, syncing and re-zoning the device clock. Schedule endpoints read the
 * stored scheme from IScheduleRepository and pass it through IWebpageScheduleSchemeConverter
 * between the domain ScheduleScheme and the page's WebpageScheduleScheme. Clock endpoints go
 * through ITimeZoneManager, and the static helpers below turn its local time, last sync date and
 * zone into the page's time objects. GetPowerMode reports problems as notification text, while the
 * time endpoints pass errors to ThrowOnError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PelriVel;
using PelriVel.Box;
using PelriVel.PowerManagement;
using PelriVel.Webpage;
using PelriVel.Webpage.Schedule;
using PelriVel.WebServer;

namespace SettingsWebServer
{
    public sealed class ScheduleWebpageController : IScheduleWebpageController
    {
        public ITimeZoneManager TimeZoneManager { get; }
        public IEmergencyStopStatusProvider EmergencyStopStatusProvider { get; }

        public IScheduleRepository ScheduleRepository { get; }

        public IWebpageScheduleSchemeConverter ScheduleSchemeConverter { get; }

        public ScheduleWebpageController(
            IScheduleRepository scheduleRepository,
            IWebpageScheduleSchemeConverter scheduleSchemeConverter,
            ITimeZoneManager timeZoneManager,
            IEmergencyStopStatusProvider emergencyStopStatusProvider)
        {
            TimeZoneManager = timeZoneManager;
            ScheduleRepository = scheduleRepository;
            ScheduleSchemeConverter = scheduleSchemeConverter;
            EmergencyStopStatusProvider = emergencyStopStatusProvider;
        }

        public async Task<WebResponse> GetPowerMode(WebRequest request)
        {
            var schedule = ScheduleRepository.GetScheduleScheme();
            var webpageScheme = ScheduleSchemeConverter.ConvertBack(schedule);
            var powerMode = schedule.PowerMode;

            var (time, error) = await ScheduleWebpageControllerUtils.GetWebpageTimeWithTimeZones(TimeZoneManager).ConfigureAwait(false);

            // The local iterator runs lazily, so the emergency-stop and time-zone checks happen
            // only when string.Join enumerates it below, once per request.
            IEnumerable<string> GetErrorMessages()
            {
                if (error != null)
                {
                    yield return error.ToString();
                }
                var emergencyStopStatusResult = EmergencyStopStatusProvider.EmergencyStopStatus;
                if (emergencyStopStatusResult.IsError)
                {
                    yield return emergencyStopStatusResult.Error.Message;
                }
                // Checked here because GetWebpageTimeWithTimeZones returns only the sync-date
                // error; a missing local zone is otherwise hidden by its fallback to UTC.
                if (TimeZoneManager.LocalTimeZone.IsError)
                {
                    yield return "Hardware clock error. Check internet connection.";
                }
            }

            // Messages are joined one per line; with no errors the notification is an empty join.
            // For example, a failed sync-date lookup plus a clock error gives two lines.
            var notification = string.Join("\n", GetErrorMessages());
            var daysSchedules = webpageScheme.DaySchedules;
            // The repository's power mode is cast to the webpage enum by value, so the two enums
            // must keep matching numeric values.
            var powerModeResponse = new PowerModeResponse((WebmanagerPowerMode)powerMode, daysSchedules, time, notification);
            return WebServerUtils.SerializeJson(powerModeResponse);
        }

        public async Task<WebResponse> SetPowerMode(WebRequest request)
        {
            var newPowerMode = request.DeserializeBody<WebpageScheduleScheme>().PowerMode;
            var currentScheme = ScheduleRepository.GetScheduleScheme();
            // Only the power mode comes from the request body; day schedules, manual power action
            // and time zone are copied from the stored scheme so they survive the change.
            var newScheme = new ScheduleScheme(newPowerMode, currentScheme.DaySchedules, currentScheme.ManualPowerAction, currentScheme.TimeZone);
            ScheduleRepository.SaveScheduleScheme(newScheme);

            // The scheme is read back after saving, so the response shows what the repository
            // actually holds.
            var scheduleScheme = ScheduleRepository.GetScheduleScheme();
            var webpageScheme = ScheduleSchemeConverter.ConvertBack(scheduleScheme);
            return WebServerUtils.SerializeJson(webpageScheme);
        }

        public async Task<WebResponse> SetSchedule(WebRequest request)
        {
            var newDaysSchedules = request.DeserializeBody<WebpageScheduleScheme>().DaySchedules;
            var currentScheme = ScheduleRepository.GetScheduleScheme();
            // The reverse of SetPowerMode: the stored power mode is kept and only the day
            // schedules are replaced before converting back to the domain scheme.
            var newScheme = new WebpageScheduleScheme(currentScheme.PowerMode, newDaysSchedules);
            ScheduleRepository.SaveScheduleScheme(ScheduleSchemeConverter.Convert(newScheme));
            return System.Net.HttpStatusCode.OK;
        }

        public async Task<WebResponse> GetCurrentTime(WebRequest request)
        {
            var (time, error) = await ScheduleWebpageControllerUtils.GetWebpageTime(TimeZoneManager).ConfigureAwait(false);
            Result.ThrowOnError(error);
            return WebServerUtils.SerializeJson(time);
        }

        public async Task<WebResponse> SetTimeZone(WebRequest request)
        {
            string timeZoneName = request.GetJsonField<string>("utc");
            // The name is looked up with the indexer, so it should be one of the keys that
            // GetPowerMode sends to the page as the list of time zones.
            var timeZone = TimeZoneManager.TimeZones[timeZoneName];
            var result = await TimeZoneManager.SetTimeZone(timeZone).ConfigureAwait(false);
            result.ThrowOnError();

            // After the zone changes, the response is the freshly formatted current time, so the
            // page shows the clock in the new zone.
            return await GetCurrentTime(request).ConfigureAwait(false);
        }

        public async Task<WebResponse> SyncTime(WebRequest request)
        {
            // The sync result is checked before reading the time, so a failed sync stops the
            // request rather than returning a stale time.
            var syncResult = await TimeZoneManager.SyncDate().ConfigureAwait(false);
            syncResult.ThrowOnError();

            var (time, error) = await ScheduleWebpageControllerUtils.GetWebpageTime(TimeZoneManager).ConfigureAwait(false);
            Result.ThrowOnError(error);
            return WebServerUtils.SerializeJson(time);
        }
    }

    public static class ScheduleWebpageControllerUtils
    {
        public static async Task<(WebpageTime, PelriVel.Error?)> GetWebpageTime(ITimeZoneManager timeZoneManager)
        {
            // Date and time are formatted separately for the page, as year-month-day and as
            // 24-hour hours:minutes without seconds.
            var now = timeZoneManager.GetLocalTime();
            string date = now.ToString("yyyy-MM-dd");
            string time = now.ToString("HH:mm");
            var syncDateResult = await timeZoneManager.GetLastSyncDate().ConfigureAwait(false);
            // If the last sync date cannot be read, DateTime.MinValue stands in for it and the
            // lookup error is handed back to the caller in the tuple.
            var lastSyncDateUtc = syncDateResult.ValueOr(DateTime.MinValue);
            // With no usable local zone, both the last-sync conversion and the displayed zone name
            // fall back to UTC.
            var timeZone = timeZoneManager.LocalTimeZone.ValueOr(TimeZoneInfo.Utc);
            var lastSyncDate = TimeZoneInfo.ConvertTimeFromUtc(lastSyncDateUtc, timeZone);
            var webpageTime = new WebpageTime(date, time, lastSyncDate.ToString("yyyy-MM-dd HH:mm:ss"), timeZoneManager.GetTimeZoneDisplayName(timeZone));
            return (webpageTime, syncDateResult.Error);
        }

        public async static Task<(WebpageTimeWithTimeZones, PelriVel.Error?)> GetWebpageTimeWithTimeZones(ITimeZoneManager timeZoneManager)
        {
            var (time, error) = await GetWebpageTime(timeZoneManager).ConfigureAwait(false);
            // Every key of TimeZones is sent, and these names are what SetTimeZone later accepts.
            var timeZones = timeZoneManager.TimeZones.Keys.ToArray();
            var timeWithTimeZones = new WebpageTimeWithTimeZones(time.Date, time.Time, time.LastSync, time.TimeZone, timeZones);
            return (timeWithTimeZones, error);
        }
    }
}
