using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Equals;

namespace PelriVel.Platform
{
    /// <summary>
    /// Compared by value, including Media, so playlists with equal items compare equal.
    /// </summary>
    [Equatable]
    public class PlatformPlaylistItem : IEquatable<PlatformPlaylistItem>
    {
        public PlatformPlaylistItem(
            string campaignId,
            string mediaId,
            int repeats,
            string start,
            string end,
            PlatformPlaylistMediaInfo media)
        {
            CampaignId = campaignId;
            MediaId = mediaId;
            Repeats = repeats;
            Start = start;
            End = end;
            Media = media;
        }

        public string CampaignId { get; }

        public string MediaId { get; }

        /// <summary>
        /// Repeats is stored without a range check; Start and End are kept as raw strings and not
        /// parsed.
        /// </summary>
        public int Repeats { get; }

        public string Start { get; }

        public string End { get; }

        public PlatformPlaylistMediaInfo Media { get; }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(PlatformPlaylistItem left, PlatformPlaylistItem right)
        {
            if (!Equals(left.CampaignId, right.CampaignId)) return false;
            if (!Equals(left.MediaId, right.MediaId)) return false;
            if (!Equals(left.Repeats, right.Repeats)) return false;
            if (!Equals(left.Start, right.Start)) return false;
            if (!Equals(left.End, right.End)) return false;
            if (!Equals(left.Media, right.Media)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(PlatformPlaylistItem other)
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
            return obj.GetType() == GetType() && EqualsInternal(this, (PlatformPlaylistItem)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = (hash * 397) ^ (CampaignId?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (MediaId?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ this.Repeats.GetHashCode();
                hash = (hash * 397) ^ (Start?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (End?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (Media?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
