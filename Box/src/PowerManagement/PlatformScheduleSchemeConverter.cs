/*
 * Turns a platform schedule scheme into the device's ScheduleScheme. Without an enabled schedule,
 * the result is a manual-mode scheme that carries only the manual power action. If either manual
 * field is missing, ScheduleScheme.Empty is returned instead. With an enabled schedule, each day's
 * work intervals become power-on and power-off actions in schedule mode. Every scheme built here
 * with new is marked UTC.
 */
namespace Box.PowerManagement
{
    using System;
    using System.Collections.Generic;
    using PelriVel.Platform;
    using PelriVel.PowerManagement;

    public sealed class PlatformScheduleSchemeConverter : IPlatformScheduleSchemeConverter
    {
        public ScheduleScheme Convert(PlatformScheduleScheme scheduleScheme)
        {
            // A null input, a missing schedule or a disabled one all take this branch, so the code
            // below can dereference Schedule without further null checks.
            if ((scheduleScheme?.Schedule == null) || !scheduleScheme.Schedule.Enabled)
            {
                if (scheduleScheme?.ManualPower != null && scheduleScheme?.ManualPowerTime != null)
                {
                    return new ScheduleScheme(
                        PowerMode.Manual,
                        null,
                        GetManualPowerAction(scheduleScheme),
                        ScheduleTimeZone.UTC);
                }
                else
                {
                    return ScheduleScheme.Empty;
                }
            }

            // Days absent from DaySchedules get no entry here, so the generator emits no actions
            // for them.
            Dictionary<DayOfWeek, IReadOnlyList<ScheduleSchemeAction>> convertedDaySchedules = new Dictionary<DayOfWeek, IReadOnlyList<ScheduleSchemeAction>>();
            if (scheduleScheme.Schedule.Enabled)
            {
                foreach (var daySchedule in scheduleScheme.Schedule.DaySchedules)
                {
                    convertedDaySchedules[daySchedule.Key] = this.ConvertDaySchedule(daySchedule.Value);
                }
            }

            // This may be null in schedule mode when either manual field is missing, and the
            // scheme is still built.
            PowerAction platformManualPowerAction = GetManualPowerAction(scheduleScheme);
            return new ScheduleScheme(PowerMode.Schedule, convertedDaySchedules, platformManualPowerAction, ScheduleTimeZone.UTC);
        }

        private List<ScheduleSchemeAction> ConvertDaySchedule(IEnumerable<DeviceWorkInterval> workIntervals)
        {
            List<ScheduleSchemeAction> actions = new List<ScheduleSchemeAction>();
            // Each interval yields up to two actions in interval order: for example, 08:00–17:00
            // gives on at 08:00, then off at 17:00. A null interval or a missing bound is skipped,
            // so an open-ended interval adds only one action.
            foreach (DeviceWorkInterval dayInterval in workIntervals)
            {
                if (dayInterval?.StartTime != null)
                {
                    actions.Add(new ScheduleSchemeAction(true, dayInterval.StartTime.Value));
                }

                if (dayInterval?.EndTime != null)
                {
                    actions.Add(new ScheduleSchemeAction(false, dayInterval.EndTime.Value));
                }
            }

            return actions;
        }

        private static PowerAction GetManualPowerAction(PlatformScheduleScheme scheduleScheme)
        {
            // Both the power value and the time are required; a partial pair yields null rather
            // than an action with a default.
            if ((scheduleScheme?.ManualPower == null) || (scheduleScheme?.ManualPowerTime == null))
            {
                return null;
            }

            return new PowerAction(scheduleScheme.ManualPower.Value, scheduleScheme.ManualPowerTime.Value);
        }
    }
}
