using System;
using System.CodeDom.Compiler;
using System.Diagnostics;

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

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(CoreAnalyticReport left, CoreAnalyticReport right)
        {
            if (left.Type != right.Type) return false;
            if (!Equals(left.CampaignId, right.CampaignId)) return false;
            if (!Equals(left.MediaId, right.MediaId)) return false;
            if (!Equals(left.StartDate, right.StartDate)) return false;
            if (!Equals(left.EndDate, right.EndDate)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(CoreAnalyticReport other)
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
            return obj.GetType() == GetType() && EqualsInternal(this, (CoreAnalyticReport)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = (hash * 397) ^ this.Type.GetHashCode();
                hash = (hash * 397) ^ (CampaignId?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (MediaId?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ this.StartDate.GetHashCode();
                hash = (hash * 397) ^ this.EndDate.GetHashCode();
                return hash;
            }
        }
    }
}
