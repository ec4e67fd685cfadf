using System;

namespace PelriVel.Platform
{
    /// <summary>
    /// The network and time of the last successful platform request; compared by value so an
    /// unchanged record is not saved again.
    /// </summary>
    public sealed class PlatformRequestInfo : IEquatable<PlatformRequestInfo>
    {
        public string NetworkSsid { get; }

        public DateTimeOffset? Time { get; }

        public PlatformRequestInfo(string networkSsid, DateTimeOffset? time)
        {
            NetworkSsid = networkSsid;
            Time = time;
        }

        public bool Equals(PlatformRequestInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(NetworkSsid, other.NetworkSsid) && Nullable.Equals(Time, other.Time);
        }

        public override bool Equals(object obj) => obj is PlatformRequestInfo other && Equals(other);

        public override int GetHashCode()
        {
            unchecked
            {
                return ((NetworkSsid?.GetHashCode() ?? 0) * 397) ^ Time.GetHashCode();
            }
        }
    }
}
