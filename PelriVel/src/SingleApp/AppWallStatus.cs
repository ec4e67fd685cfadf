/*
 * Holds the statuses of a wall's devices and compares two instances by the ordered sequence of
 * those statuses, with a hash code folded over the same sequence so that equal instances hash
 * alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

namespace PelriVel.SingleApp
{
    public sealed class AppWallStatus : IEquatable<AppWallStatus>
    {
        public IReadOnlyList<WallDeviceStatus> DeviceStatuses { get; }

        public AppWallStatus([NotNull] IReadOnlyList<WallDeviceStatus> deviceStatuses)
        {
            // A null argument becomes an empty array, so a status built from null equals one built
            // from an empty list.
            DeviceStatuses = deviceStatuses ?? Array.Empty<WallDeviceStatus>();
        }

        public bool Equals(AppWallStatus other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;

            if (DeviceStatuses == null || other.DeviceStatuses == null)
                return DeviceStatuses == null && other.DeviceStatuses == null;

            // SequenceEqual uses each WallDeviceStatus's own Equals in order, so the same statuses
            // in another order do not match.
            return DeviceStatuses.SequenceEqual(other.DeviceStatuses);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;

            return GetType() == obj.GetType() && Equals((AppWallStatus)obj);
        }

        public override int GetHashCode()
        {
            var hash = 0;
            if (DeviceStatuses != null)
            {
                foreach (var status in DeviceStatuses)
                {
                    // Null entries add 0; e.g. entries hashing to 5 then 7 give 5, then 5*397 ^ 7
                    // = 1985 ^ 7 = 1990, with overflow wrapping in the default unchecked context.
                    hash = (hash * 397) ^ (status?.GetHashCode() ?? 0);
                }
            }

            return hash;
        }
    }
}
