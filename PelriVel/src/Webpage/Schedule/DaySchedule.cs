namespace PelriVel.Webpage.Schedule
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public sealed class DaySchedule : IEquatable<DaySchedule>
    {
        [JsonProperty("id")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DayOfWeek DayOfWeek { get; }

        [JsonProperty("timespans")]
        public IReadOnlyList<WorkInterval> WorkIntervals { get; }

        public DaySchedule(DayOfWeek dayOfWeek, IReadOnlyList<WorkInterval> workIntervals)
        {
            this.DayOfWeek = dayOfWeek;
            this.WorkIntervals = workIntervals ?? Array.Empty<WorkInterval>();
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(DaySchedule left, DaySchedule right)
        {
            if (left.DayOfWeek != right.DayOfWeek) return false;
            if (left.WorkIntervals == null
                    ? right.WorkIntervals != null
                    : right.WorkIntervals == null || !left.WorkIntervals.SequenceEqual(right.WorkIntervals)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(DaySchedule other)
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
            return obj.GetType() == GetType() && EqualsInternal(this, (DaySchedule)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = this.DayOfWeek.GetHashCode();
                if (WorkIntervals != null)
                {
                    foreach (var item in WorkIntervals)
                    {
                        hash = (hash * 397) ^ (item?.GetHashCode() ?? 0);
                    }
                }

                return hash;
            }
        }
    }
}
