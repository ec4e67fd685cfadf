using System;

using Equals.Fody;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel
{
    [AddEquals]
    public class CoreAnalyticReport : ICoreMessage, IEquatable<CoreAnalyticReport>
    {
        /// <summary>
        /// Campaign ids used for playlist and system media rather than real campaigns.
        /// </summary>
        public const string LocalPlaylistCampaignId = "PLAYLIST";
        public const string SystemMediaCampaignId = "SYSTEM";

        [JsonConverter(typeof(StringEnumConverter)), JsonProperty("type")]
        public CmdType Type { get; }

        /// <summary>
        /// The JSON key has a trailing space, "campaignId ", and readers must match it exactly.
        /// </summary>
        [JsonProperty("campaignId ")]
        public string CampaignId { get; }

        [JsonProperty("mediaId")]
        public string MediaId { get; }

        /// <summary>
        /// Start and end are Unix timestamps in seconds, as produced by CoreUtils.GetCoreTimestamp.
        /// </summary>
        [JsonProperty("startDate")]
        public long StartDate { get; }

        [JsonProperty("endDate")]
        public long EndDate { get; }

        public CoreAnalyticReport(CmdType type, string campaignId, string mediaId, long startDate, long endDate)
        {
            Type = type;
            CampaignId = campaignId;
            MediaId = mediaId;
            StartDate = startDate;
            EndDate = endDate;
        }
    }
}
