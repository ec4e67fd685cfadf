/*
 * Converts between the webpage's per-day lists of work intervals and the power-management
 * ScheduleScheme, which stores each day as an ordered list of power on/off actions at times of
 * day. Convert turns every interval into an on action and an off action. It then removes the
 * off-at-midnight and on-at-midnight pair between consecutive days so work can run past midnight.
 * ConvertBack reads the actions back into intervals. A day that starts with an off action is
 * treated as powered from 00:00, and one that ends with an on action as powered until the end of
 * the day.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PelriVel.PowerManagement;
using PelriVel.Webpage.Schedule;
using DayOfWeek = System.DayOfWeek;

namespace SettingsWebServer
{
    public sealed class WebpageScheduleSchemeConverter : IWebpageScheduleSchemeConverter
    {
        public ScheduleScheme Convert(WebpageScheduleScheme scheduleScheme)
        {
            if (scheduleScheme == null)
            {
                // A null webpage scheme maps to ScheduleScheme.Empty instead of throwing.
                return ScheduleScheme.Empty;
            }

            var daySchedules = new Dictionary<DayOfWeek, List<ScheduleSchemeAction>>();

            foreach (var daySchedule in scheduleScheme.DaySchedules)
            {
                // The day number is cast straight to System.DayOfWeek, so the two enums' numeric
                // values must line up; a repeated day overwrites the earlier entry.
                daySchedules[(DayOfWeek)daySchedule.DayOfWeek] = ConvertDaySchedule(daySchedule);
            }

            MergeMidnightWorkIntervals(daySchedules);

            var scheme = daySchedules
                .ToDictionary(x => x.Key, x => (IReadOnlyList<ScheduleSchemeAction>)x.Value);

            return new ScheduleScheme(
                scheduleScheme.PowerMode,
                scheme,
                null,
                ScheduleTimeZone.Local);
        }

        // ScheduleScheme does not have a day. So if we have two day schedules:
        // (sunday: turn on 00:00 - 12:00) and (saturday: turn on 13:00 - turn off 00:00)
        // it is equal to having (sunday: turn on 00:00 - first day of the period 12:00)
        // and (monday: turn off 00:00 - turn on 12:00) and then (saturday: turn on 13:00 - turn off 00:00).
        // So actually having half-work on sunday and then day off. To fix this we must merge them.
        private void MergeMidnightWorkIntervals(Dictionary<DayOfWeek, List<ScheduleSchemeAction>> daySchedules)
        {
            var calendar = CultureInfo.InvariantCulture.Calendar;
            var today = DateTime.Now.Date;
            // Seven passes starting today pair each weekday with the following one, so all seven
            // adjacent pairs, including Saturday to Sunday, are checked once.
            for (var i = 0; i < 7; i++)
            {
                var day1 = today + TimeSpan.FromDays(i);
                var dayOfWeek1 = calendar.GetDayOfWeek(day1);
                if (!daySchedules.TryGetValue(dayOfWeek1, out var actions1))
                {
                    continue;
                }

                var day2 = today + TimeSpan.FromDays(i + 1);
                var dayOfWeek2 = calendar.GetDayOfWeek(day2);
                if (!daySchedules.TryGetValue(dayOfWeek2, out var actions2))
                {
                    continue;
                }

                if (actions1.Count == 0 || actions2.Count == 0)
                {
                    continue;
                }

                var lastDayAction = actions1.Last();
                var firstNextDayAction = actions2.First();
                // Example: Saturday [on 13:00, off 00:00] and Sunday [on 00:00, off 12:00] become
                // Saturday [on 13:00] and Sunday [off 12:00], one interval running through
                // midnight.
                if (lastDayAction.Time == TimeSpan.Zero && !lastDayAction.Power &&
                    firstNextDayAction.Time == TimeSpan.Zero && firstNextDayAction.Power)
                {
                    actions1.RemoveAt(actions1.Count - 1);
                    actions2.RemoveAt(0);
                }
            }
        }

        private List<ScheduleSchemeAction> ConvertDaySchedule(DaySchedule schedule)
        {
            var daySchedule = new List<ScheduleSchemeAction>();
            // Sorting by turn-on time keeps the actions in time order, which the merge step relies
            // on when it looks at the first and last action of a day.
            foreach (var interval in schedule.WorkIntervals.OrderBy(w => w.TurnOn.ToTimeSpan()))
            {
                daySchedule.Add(new ScheduleSchemeAction(true, interval.TurnOn.ToTimeSpan()));
                daySchedule.Add(new ScheduleSchemeAction(false, interval.TurnOff.ToTimeSpan()));
            }

            return daySchedule;
        }

        public WebpageScheduleScheme ConvertBack(ScheduleScheme scheduleScheme)
        {
            if (scheduleScheme == null)
            {
                return WebpageScheduleScheme.Empty;
            }

            var daySchedules = new List<DaySchedule>();
            // Keys are ordered by their System.DayOfWeek value, so Sunday comes first in the
            // output.
            foreach (var kvp in scheduleScheme.DaySchedules.OrderBy(kvp => kvp.Key))
            {
                var dayOfWeek = kvp.Key;
                var actions = kvp.Value;
                var workIntervals = new List<WorkInterval>();
                for (var i = 0; i < actions.Count; i++)
                {
                    var action = actions[i];

                    // if we must enable power on time (0,0)
                    if (i == 0 && !action.Power)
                    {
                        workIntervals.Add(new WorkInterval(
                            DayTime.FromTimeSpan(TimeSpan.Zero),
                            DayTime.FromTimeSpan(action.Time)));
                    }

                    // if we must enable it at last day time (12:00:00)
                    else if (i == actions.Count - 1 && action.Power)
                    {
                        // The 12 AM DayTime stands for the end of the day, matching the midnight
                        // turn-off that Convert merged away. For example, [off 12:00, on 13:00]
                        // gives 00:00-12:00 and 13:00-12 AM.
                        workIntervals.Add(new WorkInterval(
                            DayTime.FromTimeSpan(action.Time),
                            new DayTime("12", "00", DayPeriod.AM)));
                    }

                    // normal actions
                    else
                    {
                        // A pair must be on then off: [on 08:00, off 17:00] yields 08:00-17:00,
                        // while two consecutive on actions throw.
                        var nextAction = actions[i + 1];
                        if (!action.Power || nextAction.Power)
                        {
                            throw new ArgumentException("Power schedule scheme is not valid!");
                        }

                        workIntervals.Add(new WorkInterval(
                            DayTime.FromTimeSpan(action.Time),
                            DayTime.FromTimeSpan(nextAction.Time)));

                        // do not iterate over next action because it must be turn off
                        i++;
                    }
                }

                daySchedules.Add(new DaySchedule((PelriVel.Webpage.Schedule.DayOfWeek)dayOfWeek, workIntervals));
            }

            return new WebpageScheduleScheme(scheduleScheme.PowerMode, daySchedules);
        }

    }
}
