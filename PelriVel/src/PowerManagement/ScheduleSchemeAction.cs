/*
 * Value object for one scheduled power change: an on/off flag and a TimeSpan, compared by value so
 * that ScheduleScheme can match day lists with SequenceEqual.
 */
using System;

namespace PelriVel.PowerManagement
{
    public class ScheduleSchemeAction : IEquatable<ScheduleSchemeAction>
    {
        public bool Power { get; }
        public TimeSpan Time { get; }

        public ScheduleSchemeAction(bool power, TimeSpan time)
        {
            Power = power;
            Time = time;
        }

        public virtual bool Equals(ScheduleSchemeAction other)
        {
            if (ReferenceEquals(null, other)) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            return Power == other.Power && Time.Equals(other.Time);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            // Object equality also requires the exact same runtime type, so an instance of a
            // derived type never equals a base instance through this overload.
            return obj.GetType() == GetType() && Equals((ScheduleSchemeAction)obj);
        }

        public override int GetHashCode()
        {
            var hashCode = Power.GetHashCode();
            return hashCode * 397 ^ Time.GetHashCode();
        }
    }
}
