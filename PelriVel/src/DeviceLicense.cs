using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;

namespace PelriVel
{
    [Equals]
    public class DeviceLicense : IEquatable<DeviceLicense>
    {
        /// <summary>
        /// Code 0 is the expired sentinel and -1 the never-expiring one; any other value is a
        /// timestamp compared with the current time.
        /// </summary>
        public static readonly DeviceLicense ExpiredLicense = new DeviceLicense(0L);
        public static readonly DeviceLicense EndlessLicense = new DeviceLicense(-1L);

        [JsonIgnore]
        public bool IsEndless => Code == -1L;
        [JsonIgnore]
        public bool IsExpired
        {
            get
            {
                if (Code == 0L)
                {
                    return true;
                }
                if (Code == -1L)
                {
                    return false;
                }

                return CoreUtils.GetCurrentTimestamp() >= Code;
            }
        }

        /// <summary>
        /// Codes below -1 are rejected; -1 and 0 are sentinels, not real timestamps.
        /// </summary>
        public bool IsValid() => Code >= -1;
        [JsonIgnore]
        public DateTimeOffset ExpirationTime { get; }
        public long Code { get; }

        public DeviceLicense(long code)
        {
            Code = code;
            // Converted once at construction, so for the sentinels this holds whatever the
            // timestamp conversion makes of 0 or -1.
            ExpirationTime = CoreUtils.GetTimeFromTimestamp(Code);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(DeviceLicense left, DeviceLicense right)
        {
            if (!Equals(left.Code, right.Code)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(DeviceLicense other)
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
            return obj.GetType() == GetType() && EqualsInternal(this, (DeviceLicense)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = (hash * 397) ^ this.Code.GetHashCode();
                return hash;
            }
        }
    }
}
