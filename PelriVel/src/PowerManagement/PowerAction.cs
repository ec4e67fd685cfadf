/*
 * Immutable power on/off command stamped with a DateTimeOffset, with value equality over both
 * fields and a check that a manual action is still recent.
 */
using System;
using Newtonsoft.Json;

namespace PelriVel.PowerManagement
{
    public sealed class PowerAction : IEquatable<PowerAction>
    {
        public bool Power { get; }
        public DateTimeOffset Time { get; }

        public PowerAction(bool power, DateTimeOffset time)
        {
            Power = power;
            Time = time;
        }

        /// <summary>
        /// Valid when the action lies within 24 hours of the provider's UTC time in either
        /// direction, since Duration takes the absolute gap. For an action at 10:00 UTC, 09:00 the
        /// next day (23 h) passes and 11:00 (25 h) fails. A null action always fails.
        /// </summary>
        public static bool IsManualPowerActionValid(PowerAction powerAction, ITimeProvider timeProvider)
        {
            if (powerAction == null)
            {
                return false;
            }
            var manualPowerOffset = TimeSpan.FromHours(24);
            return (timeProvider.UtcTime - powerAction.Time).Duration() < manualPowerOffset;
        }

        public override string ToString()
        {
            return $"Power action: power {Power}, time: {Time}";
        }

        public bool Equals(PowerAction other)
        {
            if (ReferenceEquals(null, other)) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            // DateTimeOffset.Equals compares the UTC instant, so the same moment written with
            // different offsets counts as equal.
            return Power == other.Power && Time.Equals(other.Time);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            return obj.GetType() == GetType() && Equals((PowerAction)obj);
        }

        public override int GetHashCode()
        {
            var hashCode = Power.GetHashCode();
            return hashCode * 397 ^ Time.GetHashCode();
        }
    }
}
