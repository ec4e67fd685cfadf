/*
 * Immutable weekly power schedule: a power mode, per-weekday lists of timed actions, an optional
 * manual power action and a time zone choice. Both enums serialize as their names through
 * StringEnumConverter. Equality compares all four parts, with each day's list compared item by
 * item in order. The hash uses only parts that equality also compares, so equal schemes hash
 * alike. With returns a copy that differs only in the manual action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel.PowerManagement
{
    public sealed class ScheduleScheme
    {
        /// <summary>
        /// Shared default: manual mode, no day schedules, no manual action, UTC.
        /// </summary>
        public static readonly ScheduleScheme Empty = new ScheduleScheme(PowerMode.Manual, null, null, ScheduleTimeZone.UTC);

        [JsonConverter(typeof(StringEnumConverter))]
        public PowerMode PowerMode { get; }
        public IReadOnlyDictionary<DayOfWeek, IReadOnlyList<ScheduleSchemeAction>> DaySchedules { get; }
        public PowerAction ManualPowerAction { get; }

        [JsonConverter(typeof(StringEnumConverter))]
        public ScheduleTimeZone TimeZone { get; }

        public ScheduleScheme(PowerMode powerMode, IReadOnlyDictionary<DayOfWeek, IReadOnlyList<ScheduleSchemeAction>> daySchedules, PowerAction manualPowerAction, ScheduleTimeZone timeZone)
        {
            TimeZone = timeZone;
            PowerMode = powerMode;
            // A null dictionary becomes an empty one, so DaySchedules is never null for the
            // equality and hash code below.
            DaySchedules = daySchedules ?? new Dictionary<DayOfWeek, IReadOnlyList<ScheduleSchemeAction>>();
            ManualPowerAction = manualPowerAction;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ScheduleScheme target)) { return false; }

            return PowerMode == target.PowerMode
                && Equals(ManualPowerAction, target.ManualPowerAction)
                && Equals(DaySchedules, target.DaySchedules)
                && TimeZone == target.TimeZone;
        }

        /// <summary>
        /// Null-aware comparison: two nulls are equal and one null is not; otherwise PowerAction
        /// value equality applies.
        /// </summary>
        private static bool Equals(PowerAction a, PowerAction b)
        {
            if (a == null && b == null) { return true; }
            if (a == null || b == null) { return false; }
            return a.Equals(b);
        }

        /// <summary>
        /// Equal when both dictionaries hold the same weekdays and each weekday's lists contain
        /// equal actions in the same order. Count is read directly, so neither argument may be
        /// null.
        /// </summary>
        public static bool Equals(IReadOnlyDictionary<DayOfWeek, IReadOnlyList<ScheduleSchemeAction>> a, IReadOnlyDictionary<DayOfWeek, IReadOnlyList<ScheduleSchemeAction>> b)
        {
            if (a.Count != b.Count) { return false; }
            foreach (var pair in a)
            {
                var aItems = pair.Value;
                if (!b.TryGetValue(pair.Key, out var bItems))
                {
                    return false;
                }

                if (aItems.Count != bItems.Count)
                {
                    return false;
                }

                if (!aItems.SequenceEqual(bItems))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// PowerMode, TimeZone and the set of scheduled weekdays feed the hash, so schemes that
        /// compare equal hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var days = 0;
                foreach (var pair in DaySchedules)
                {
                    // Each weekday sets one bit by its enum value, so schedules on Monday (1) and
                    // Wednesday (3) give 0b1010 = 10, whatever actions those days hold.
                    days |= 1 << (int)pair.Key;
                }

                var hashCode = -924824125;
                hashCode = hashCode * -1521134295 + PowerMode.GetHashCode();
                hashCode = hashCode * -1521134295 + TimeZone.GetHashCode();
                return hashCode * -1521134295 + days;
            }
        }

        /// <summary>
        /// The new scheme shares this one's DaySchedules dictionary instance rather than copying
        /// it.
        /// </summary>
        public ScheduleScheme With(PowerAction newManualPowerAction) => new ScheduleScheme(PowerMode, DaySchedules, newManualPowerAction, TimeZone);
    }
}
