using System;

namespace PelriVel.Platform
{
    /// <summary>
    /// One working interval of a platform schedule day; either end may be missing.
    /// </summary>
    public sealed class DeviceWorkInterval : IEquatable<DeviceWorkInterval>
    {
        public TimeSpan? StartTime { get; }

        public TimeSpan? EndTime { get; }

        public DeviceWorkInterval(TimeSpan? startTime, TimeSpan? endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public bool Equals(DeviceWorkInterval other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Two missing ends count as equal; a missing end never equals a set one.
            return Nullable.Equals(StartTime, other.StartTime) && Nullable.Equals(EndTime, other.EndTime);
        }

        /// <summary>
        /// The class is sealed, so only another DeviceWorkInterval can be equal.
        /// </summary>
        public override bool Equals(object obj) => obj is DeviceWorkInterval other && Equals(other);

        public override int GetHashCode()
        {
            unchecked
            {
                // A null end hashes as 0, so all intervals with both ends missing hash alike.
                return (StartTime.GetHashCode() * 397) ^ EndTime.GetHashCode();
            }
        }
    }
}
