using System;

namespace PelriVel.Platform
{
    /// <summary>
    /// The media file of a platform playlist item: its name, MD5 hash and size in bytes.
    /// </summary>
    public sealed class PlatformPlaylistMediaInfo : IEquatable<PlatformPlaylistMediaInfo>
    {
        public string Name { get; }

        public string Hash { get; }

        /// <summary>
        /// A long, unlike PackageInfo.Size, which is an int.
        /// </summary>
        public long Size { get; }

        public PlatformPlaylistMediaInfo(string name, string hash, long size)
        {
            Name = name;
            Hash = hash;
            Size = size;
        }

        public bool Equals(PlatformPlaylistMediaInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // string.Equals is ordinal and case-sensitive, so hashes that differ only in letter
            // case are unequal.
            return string.Equals(Name, other.Name) && string.Equals(Hash, other.Hash) && Size == other.Size;
        }

        public override bool Equals(object obj) => obj is PlatformPlaylistMediaInfo other && Equals(other);

        public override int GetHashCode()
        {
            unchecked
            {
                // A null Name or Hash hashes as 0, which matches Equals treating two nulls as
                // equal.
                var hash = Name?.GetHashCode() ?? 0;
                hash = (hash * 397) ^ (Hash?.GetHashCode() ?? 0);
                return (hash * 397) ^ Size.GetHashCode();
            }
        }
    }
}
