namespace PelriVel.Webpage.Schedule
{
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public sealed class DayTime : IEquatable<DayTime>
    {
        public string Hours { get; }

        public string Minutes { get; }

        [JsonProperty("midday")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DayPeriod DayPeriod { get; }

        /// <summary>
        /// Construct instance of DayTime model class.
        /// </summary>
        /// <param name="hours">Hours (0-12)</param>
        /// <param name="minutes">Minutes (0-59)</param>
        /// <param name="dayPeriod">AM or PM</param>
        /// <exception cref="ArgumentNullException">Throws when hours or minutes is null.</exception>
        /// <exception cref="ArgumentException">Throws when is not possible
        /// to parse parameters to integer
        /// or when hours in not in (0-12) range
        /// or when minutes is not in (0-59) range.</exception>
        public DayTime(string hours, string minutes, DayPeriod dayPeriod)
        {
            ValidateNumber(hours, 12, nameof(hours));
            ValidateNumber(minutes, 59, nameof(minutes));
            this.Hours = hours;
            this.Minutes = minutes;
            this.DayPeriod = dayPeriod;
        }

        public static DayTime FromTimeSpan(TimeSpan timeSpan)
        {
            var date = new DateTime().Add(timeSpan);
            var timeParams = date.ToString("hh mm tt", CultureInfo.InvariantCulture).Split(' ');
            return new DayTime(timeParams[0], timeParams[1],
                timeParams[2] == "AM" ? DayPeriod.AM : DayPeriod.PM);
        }

        public TimeSpan ToTimeSpan()
        {
            var timeString = $"{this.Hours}:{this.Minutes} {this.DayPeriod}";
            return DateTime.Parse(timeString, CultureInfo.InvariantCulture).TimeOfDay;
        }

        internal static void ValidateNumber(string text, int maxValue, string variableName)
        {
            if (text == null)
            {
                throw new ArgumentNullException(variableName);
            }

            if (!int.TryParse(text, out var value))
            {
                throw new ArgumentException($"Can't parse {variableName} from: {text}");
            }

            if (value < 0 || value > maxValue)
            {
                throw new ArgumentException($"{variableName} value is invalid");
            }
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(DayTime left, DayTime right)
        {
            if (!Equals(left.Hours, right.Hours)) return false;
            if (!Equals(left.Minutes, right.Minutes)) return false;
            if (left.DayPeriod != right.DayPeriod) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(DayTime other)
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
            return obj.GetType() == GetType() && EqualsInternal(this, (DayTime)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = Hours?.GetHashCode() ?? 0;
                hash = (hash * 397) ^ (Minutes?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ this.DayPeriod.GetHashCode();
                return hash;
            }
        }
    }
}
