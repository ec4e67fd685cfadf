using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Equals;
using Newtonsoft.Json;

namespace PelriVel.Platform
{
    /// <summary>
    /// Compared by value; ManualPower, ManualPowerTime and Schedule are each nullable, so two
    /// schemes with all three null are equal.
    /// </summary>
    [Equatable]
    public sealed class PlatformScheduleScheme : IEquatable<PlatformScheduleScheme>
    {
        public PlatformScheduleScheme(bool? manualPower, DateTimeOffset? manualPowerTime, PlatformWeekScheduleScheme schedule)
        {
            ManualPower = manualPower;
            ManualPowerTime = manualPowerTime;
            Schedule = schedule;
        }

        /// <summary>
        /// Serialized as "power" and "powerOn", not by the property names.
        /// </summary>
        [JsonProperty("power")]
        public bool? ManualPower { get; }

        [JsonProperty("powerOn")]
        public DateTimeOffset? ManualPowerTime { get; }

        [JsonProperty("schedule")]
        public PlatformWeekScheduleScheme Schedule { get; }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(PlatformScheduleScheme left, PlatformScheduleScheme right)
        {
            if (!Equals(left.ManualPower, right.ManualPower)) return false;
            if (!Equals(left.ManualPowerTime, right.ManualPowerTime)) return false;
            if (!Equals(left.Schedule, right.Schedule)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(PlatformScheduleScheme other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return EqualsInternal(this, other);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && EqualsInternal(this, (PlatformScheduleScheme)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = (hash * 397) ^ (ManualPower?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (ManualPowerTime?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (Schedule?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
