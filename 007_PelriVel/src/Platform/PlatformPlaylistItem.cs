using Equals;

namespace PelriVel.Platform
{
    /// <summary>
    /// Compared by value, including Media, so playlists with equal items compare equal.
    /// </summary>
    [Equatable]
    public class PlatformPlaylistItem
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
    }
}
