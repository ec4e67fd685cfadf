/*
 * Converts a core analytic report into an immutable, equatable platform report. FromCoreReport
 * picks the media type from the core campaign id, routes the core media id into either MediaId or
 * MediaName, and turns the Unix-second start and end times into UTC DateTimes. Type and Version
 * are fixed constants on every instance.
 */
using System;
using Equals;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel.Platform
{
    [Equatable]
    public class PlatformAnalyticReport
    {
        public PlatformAnalyticReport(DateTime deviceTimestamp, DateTime startDate, DateTime endDate, string mediaId, string mediaName, string campaignId, MediaType mediaType)
        {
            DeviceTimestamp = deviceTimestamp;
            StartDate = startDate;
            EndDate = endDate;
            MediaId = mediaId;
            MediaName = mediaName;
            CampaignId = campaignId;
            MediaType = mediaType;
            Type = "mediaView";
            Version = 2;
        }

        /// <summary>
        /// Ignored during equality, so two reports built from the same core report at different
        /// moments still compare equal.
        /// </summary>
        [IgnoreDuringEquals]
        public DateTime DeviceTimestamp { get; }

        public DateTime StartDate { get; }

        public DateTime EndDate { get; }

        public string MediaId { get; }

        public string MediaName { get; }

        public string CampaignId { get; }

        /// <summary>
        /// Written to JSON as the enum member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MediaType MediaType { get; }

        public string Type { get; }

        public int Version { get; }

        public static PlatformAnalyticReport FromCoreReport(CoreAnalyticReport coreReport)
        {
            if (coreReport == null)
            {
                throw new ArgumentNullException(nameof(coreReport));
            }

            var mediaType = ParseMediaType(coreReport.CampaignId);
            string? mediaId = null;
            string? mediaName = null;
            string? campaignId = null;

            // Only campaign reports keep both ids. For playlist or system reports the core media
            // id is kept as MediaName, and MediaId and CampaignId stay null.
            if (mediaType == MediaType.Campaign)
            {
                mediaId = coreReport.MediaId;
                campaignId = coreReport.CampaignId;
            }
            else
            {
                mediaName = coreReport.MediaId;
            }

            return new PlatformAnalyticReport(
                Utilities.UtcTime.UtcDateTime,
                DateTimeOffset.FromUnixTimeSeconds(coreReport.StartDate).UtcDateTime,
                DateTimeOffset.FromUnixTimeSeconds(coreReport.EndDate).UtcDateTime,
                mediaId,
                mediaName,
                campaignId,
                mediaType);
        }

        internal static MediaType ParseMediaType(string campaignId)
        {
            // Exact, case-sensitive match; any other value, including null or "playlist", falls
            // through to Campaign.
            return campaignId switch
            {
                "PLAYLIST" => MediaType.Playlist,
                "SYSTEM" => MediaType.System,
                _ => MediaType.Campaign,
            };
        }

    }
}
