/*
 * Expands a ScheduleScheme into concrete UTC power actions for a number of days, starting at
 * today's UTC date. Manual mode yields an empty schedule, and AutoTurnOn yields a single power-on
 * action. Schedule mode walks each day, looks up that weekday's actions and shifts them by the
 * local base offset when the scheme is Local. Adjacent actions at the same instant cancel out. The
 * device's last power action and the scheme's manual action are then appended when PowerAction
 * accepts them as valid.
 */
namespace Box.PowerManagement
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using PelriVel;
    using PelriVel.Box;
    using PelriVel.PowerManagement;

    /// <summary>
    /// Schedule generator.
    /// </summary>
    public sealed class ScheduleGenerator : IScheduleGenerator
    {
        public IDevicePowerManager DevicePowerManager { get; }

        public ITimeZoneManager TimeZoneManager { get; }

        public ITimeProvider TimeProvider { get; }

        public ScheduleGenerator(
            IDevicePowerManager devicePowerManager,
            ITimeZoneManager timeZoneManager,
            ITimeProvider timeProvider)
        {
            this.DevicePowerManager = devicePowerManager;
            this.TimeZoneManager = timeZoneManager;
            this.TimeProvider = timeProvider;
        }

        /// <inheritdoc/>
        public IReadOnlySchedule Generate(ScheduleScheme scheduleScheme, int days = 14)
        {
            if ((scheduleScheme == null) || (scheduleScheme.PowerMode == PowerMode.Manual))
            {
                return Schedule.CreateEmptySchedule();
            }

            if (scheduleScheme.PowerMode == PowerMode.AutoTurnOn)
            {
                return GetAutoTurnOnSchedule();
            }

            Logger.Debug($"Generate {scheduleScheme.TimeZone} schedule");

            List<PowerAction> actions = new List<PowerAction>();

            Calendar calendar = CultureInfo.InvariantCulture.Calendar;
            DateTime currDate = this.TimeProvider.UtcTime.Date;
            // d counts days from today's UTC midnight, so with days = 14 the schedule covers today
            // plus the next 13 days.
            for (int d = 0; d < days; d++)
            {
                DateTime startDayTime = currDate + TimeSpan.FromDays(d);
                DayOfWeek dayOfWeek = calendar.GetDayOfWeek(startDayTime);
                if (scheduleScheme.DaySchedules.TryGetValue(dayOfWeek, out IReadOnlyList<ScheduleSchemeAction> dayActions))
                {
                    this.CreateDayActions(scheduleScheme, startDayTime, dayActions, ref actions);
                }
            }

            // Remove contradictory actions.
            for (int i = 0; i < actions.Count - 1; i++)
            {
                // Only neighbours in list order are compared, and a matching pair is dropped
                // together regardless of power. For example, [on 08:00, off 08:00, on 09:00] loses
                // its first two entries. The i-- makes the loop recheck the same index against its
                // new neighbour.
                if (actions[i].Time == actions[i + 1].Time)
                {
                    actions.RemoveAt(i);
                    actions.RemoveAt(i);
                    i--;
                }
            }

            Schedule schedule = new Schedule(actions);

            PowerAction lastDevicePowerAction = this.DevicePowerManager.LastPowerAction;
            // Manual actions are added after the pair removal, so the removal never cancels them.
            if (PowerAction.IsManualPowerActionValid(lastDevicePowerAction, this.TimeProvider))
            {
                schedule.AddAction(lastDevicePowerAction);
            }

            if (PowerAction.IsManualPowerActionValid(scheduleScheme.ManualPowerAction, this.TimeProvider))
            {
                schedule.AddAction(scheduleScheme.ManualPowerAction);
            }

            return schedule;
        }

        private static Schedule GetAutoTurnOnSchedule()
        {
            Schedule schedule = Schedule.CreateEmptySchedule();
            // MinValue places the power-on at the earliest representable time, so it is already
            // due whenever the schedule is read.
            schedule.AddAction(new PowerAction(true, DateTimeOffset.MinValue));
            return schedule;
        }

        private void CreateDayActions(ScheduleScheme scheduleScheme, DateTime startDayTime, IReadOnlyList<ScheduleSchemeAction> dayActions, ref List<PowerAction> actions)
        {
            if (dayActions == null || dayActions.Count == 0)
            {
                return;
            }

            // Without a known local zone, UTC is assumed, which makes the offset zero.
            TimeZoneInfo timeZone = this.TimeZoneManager.LocalTimeZone.ValueOr(TimeZoneInfo.Utc);
            var platformOffset = scheduleScheme.TimeZone == ScheduleTimeZone.Local ? timeZone.BaseUtcOffset : TimeSpan.Zero;
            foreach (var dayAction in dayActions)
            {
                // For example, in a Local scheme with a +02:00 base offset, an 08:00 action on day
                // D becomes D 06:00 UTC, while a UTC scheme keeps 08:00.
                var actionTime = startDayTime.Add(dayAction.Time) - platformOffset;
                var scheduleTime = new DateTimeOffset(actionTime, TimeSpan.Zero);
                actions.Add(new PowerAction(
                    dayAction.Power,
                    scheduleTime));
            }
        }
    }
}
