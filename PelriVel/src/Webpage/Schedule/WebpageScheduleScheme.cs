namespace PelriVel.Webpage.Schedule
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public sealed class WebpageScheduleScheme : IEquatable<WebpageScheduleScheme>
    {
        public WebpageScheduleScheme(
            PelriVel.PowerManagement.PowerMode powerMode,
            IReadOnlyList<DaySchedule> daySchedules)
        {
            this.PowerMode = powerMode;
            this.DaySchedules = daySchedules ?? Array.Empty<DaySchedule>();
        }
        
        public static readonly WebpageScheduleScheme Empty = new WebpageScheduleScheme(PelriVel.PowerManagement.PowerMode.Manual, null);

        [JsonConverter(typeof(StringEnumConverter))]
        public PelriVel.PowerManagement.PowerMode PowerMode { get; }

        [JsonProperty("week")]
        public IReadOnlyList<DaySchedule> DaySchedules { get; }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(WebpageScheduleScheme left, WebpageScheduleScheme right)
        {
            if (left.PowerMode != right.PowerMode) return false;
            if (left.DaySchedules == null
                    ? right.DaySchedules != null
                    : right.DaySchedules == null || !left.DaySchedules.SequenceEqual(right.DaySchedules)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(WebpageScheduleScheme other)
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
            return obj.GetType() == GetType() && EqualsInternal(this, (WebpageScheduleScheme)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = PowerMode.GetHashCode();
                if (DaySchedules != null)
                {
                    foreach (var item in DaySchedules)
                    {
                        hash = (hash * 397) ^ (item?.GetHashCode() ?? 0);
                    }
                }

                return hash;
            }
        }
    }
}
