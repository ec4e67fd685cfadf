/*
 * Describes one media item to download, holding its id, name, core name and hash. Two items are
 * equal when all four strings match, null matching null. The hash code mixes the same four fields
 * in the same order, so equal items hash alike and can be compared or deduplicated by value.
 */
using System;

namespace PelriVel {
	/*
	 * Represents information about media item which we should download
	 */
	public class DownloadMediaItem : IEquatable<DownloadMediaItem> {
		public string Id       { get; }
		public string Name     { get; }
		public string CoreName { get; }
		public string Hash     { get; }

		public DownloadMediaItem(string mediaId, string name, string coreName, string hash) {
			Id       = mediaId;
			Name     = name;
			CoreName = coreName;
			Hash     = hash;
		}

		private static bool AreEqual(DownloadMediaItem left, DownloadMediaItem right) {
			return object.Equals(left.Id, right.Id)
			       && object.Equals(left.Name, right.Name)
			       && object.Equals(left.CoreName, right.CoreName)
			       && object.Equals(left.Hash, right.Hash);
		}

		public virtual bool Equals(DownloadMediaItem other) {
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return AreEqual(this, other);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			return GetType() == obj.GetType() && AreEqual(this, (DownloadMediaItem) obj);
		}

		/// <summary>
		/// A null field contributes 0, matching object.Equals treating two nulls as equal.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				int hash = Id?.GetHashCode() ?? 0;
				hash = (hash * 397) ^ (Name?.GetHashCode() ?? 0);
				hash = (hash * 397) ^ (CoreName?.GetHashCode() ?? 0);
				hash = (hash * 397) ^ (Hash?.GetHashCode() ?? 0);
				return hash;
			}
		}
	}
}
