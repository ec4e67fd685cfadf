/*
 * Represents one semicolon-separated playlist line and converts it to and from text. Parse reads
 * fields by position, and missing or non-numeric fields fall back to defaults instead of failing.
 * ToString writes the first nine fields in the same order.
 */
using System;
using Equals;
using JetBrains.Annotations;

namespace PelriVel
{
	[PublicAPI]
	[Equals(DoNotAddEqualityOperators = true)]
	public class PlaylistEntry
	{
		public DateTimeOffset StartTime { get; }

		public string CoreName { get; }

		public int RepeatCount { get; }

		public int LengthSeconds { get; }

		public string MediaType { get; }

		public string MediaId { get; }

		public string CampaignId { get; }

		public int SizeBytes { get; }

		public string Hash { get; }

		public string PlaylistId { get; }

		public PlaylistEntry(string coreName, int repeatCount, int sizeBytes = 0, string mediaId = "", string hash = "")
		{
			// The short constructor fills the remaining fields with fixed defaults and leaves
			// PlaylistId null.
			StartTime = DateTimeOffset.MinValue;
			CoreName = coreName;
			RepeatCount = repeatCount;
			LengthSeconds = 0;
			MediaType = "video";
			MediaId = mediaId;
			CampaignId = "";
			SizeBytes = sizeBytes;
			Hash = hash;
		}

		public PlaylistEntry(DateTimeOffset startTime, string coreName, int repeatCount, int lengthSeconds,
			string mediaType, string mediaId, string campaignId, int sizeBytes, string hash, string playlistId = null)
		{
			StartTime = startTime;
			CoreName = coreName;
			RepeatCount = repeatCount;
			LengthSeconds = lengthSeconds;
			MediaType = mediaType;
			MediaId = mediaId;
			CampaignId = campaignId;
			SizeBytes = sizeBytes;
			Hash = hash;
			PlaylistId = playlistId;
		}

		public static PlaylistEntry Parse(string text, bool validateMediaId = false)
		{
			if (text is null)
			{
				throw new ArgumentNullException(nameof(text));
			}

			var parts = text.Trim().Split(';');

			// Field 0 is Unix seconds, converted to the local offset; a missing or non-numeric
			// value gives 0, the Unix epoch.
			var startTime = DateTimeOffset.FromUnixTimeSeconds(ParseInt32(0)).ToLocalTime();
			var coreName = ParseString(1);
			var repeatCount = ParseInt32(2);
			var lengthSeconds = ParseInt32(3);
			var mediaType = ParseString(4, "");
			var mediaId = ParseString(5, "");
			var campaignId = ParseString(6, "");
			var sizeBytes = ParseInt32(7);
			var hash = ParseString(8);
			// Unlike the other text fields, a missing playlist id stays null rather than empty.
			var playlistId = ParseString(9, null);

			// With validation on, an empty media id takes the core name.
			if (validateMediaId && string.IsNullOrEmpty(mediaId))
			{
				mediaId = coreName;
			}

			return new PlaylistEntry(startTime, coreName, repeatCount, lengthSeconds, mediaType, mediaId,
				campaignId, sizeBytes, hash, playlistId);

			string ParseString(int index, string defaultValue = "")
			{
				return index >= parts.Length ? defaultValue : parts[index].Trim();
			}

			int ParseInt32(int index)
			{
				if (index >= parts.Length)
				{
					return 0;
				}

				// int.TryParse accepts surrounding whitespace, so these fields need no trim;
				// overflow or other text yields 0.
				return int.TryParse(parts[index], out var value) ? value : 0;
			}
		}

		public static bool TryParse(string text, out PlaylistEntry entry)
		{
			try
			{
				// Null text makes Parse throw, which gives false here; media id validation stays
				// off.
				entry = Parse(text);
				return true;
			}
			catch (Exception)
			{
				entry = null;
				return false;
			}
		}

		/// <summary>
		/// PlaylistId is not written, so parsing this output gives a null playlist id.
		/// </summary>
		public override string ToString() =>
			$@"{StartTime.ToUnixTimeSeconds()};{CoreName};{RepeatCount};{LengthSeconds};{MediaType};" +
			$@"{MediaId};{CampaignId};{SizeBytes};{Hash}";
	}
}
