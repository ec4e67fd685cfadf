using System;
using System.Collections.Generic;
using System.Linq;

namespace PelriVel.Platform
{
    /// <summary>
    /// The platform's weekly schedule: the working intervals of each day, used when Enabled.
    /// </summary>
    public sealed class PlatformWeekScheduleScheme : IEquatable<PlatformWeekScheduleScheme>
    {
        public bool Enabled { get; }

        public IReadOnlyDictionary<DayOfWeek, IReadOnlyList<DeviceWorkInterval>> DaySchedules { get; }

        public PlatformWeekScheduleScheme(bool enabled, IReadOnlyDictionary<DayOfWeek, IReadOnlyList<DeviceWorkInterval>> daySchedules)
        {
            Enabled = enabled;
            // A null dictionary becomes an empty one, so DaySchedules is never null and Equals
            // needs no check.
            DaySchedules = daySchedules ?? new Dictionary<DayOfWeek, IReadOnlyList<DeviceWorkInterval>>();
        }

        public bool Equals(PlatformWeekScheduleScheme other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // A day with a null list equals one with an empty list, and intervals must match in
            // order.
            return Enabled == other.Enabled
                && DaySchedules.Count == other.DaySchedules.Count
                && DaySchedules.All(d => other.DaySchedules.TryGetValue(d.Key, out var intervals)
                    && (d.Value ?? Array.Empty<DeviceWorkInterval>()).SequenceEqual(intervals ?? Array.Empty<DeviceWorkInterval>()));
        }

        public override bool Equals(object obj) => obj is PlatformWeekScheduleScheme other && Equals(other);

        /// <summary>
        /// Hashes only Enabled and the day count, so schedules with the same days but different
        /// intervals collide, which still agrees with Equals.
        /// </summary>
        public override int GetHashCode() => (Enabled.GetHashCode() * 397) ^ DaySchedules.Count;
    }
}
