/*
 * Extends a playing entity with the start and end times of playback and the media length. Value
 * equality covers these three values plus the base entity type, media kind, id and media id. The
 * hash code combines the same seven values, so the two stay consistent when a base field is added
 * only if both are updated.
 */
using System;
using Newtonsoft.Json;

namespace PelriVel {
	public sealed class ExtendedPlayingEntity : PlayingEntity, IEquatable<ExtendedPlayingEntity> {
		public DateTimeOffset MediaStartPlayTime { get; }
		public DateTimeOffset MediaEndPlayTime   { get; }
		public TimeSpan       MediaLength        { get; }

		public ExtendedPlayingEntity(PlayingEntityType entityType, string id, MediaKind mediaKind, string mediaId, DateTimeOffset mediaStartPlayTime, DateTimeOffset mediaEndPlayTime, TimeSpan mediaLength) : base(entityType, id, mediaKind, mediaId) {
			MediaStartPlayTime = mediaStartPlayTime;
			MediaEndPlayTime   = mediaEndPlayTime;
			MediaLength        = mediaLength;
		}

		/// <summary>
		/// Compares the inherited base fields here as well, so a change to PlayingEntity's identity
		/// fields needs a matching change in this method and in GetHashCode.
		/// </summary>
		private static bool AreEqual(ExtendedPlayingEntity left, ExtendedPlayingEntity right) {
			return left.MediaStartPlayTime.Equals(right.MediaStartPlayTime)
			       && left.MediaEndPlayTime.Equals(right.MediaEndPlayTime)
			       && left.MediaLength.Equals(right.MediaLength)
			       && left.EntityType == right.EntityType
			       && left.MediaKind == right.MediaKind
			       && object.Equals(left.Id, right.Id)
			       && object.Equals(left.MediaId, right.MediaId);
		}

		public bool Equals(ExtendedPlayingEntity other) {
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return AreEqual(this, other);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The runtime type check means a plain PlayingEntity with identical base fields is
			// never equal to an ExtendedPlayingEntity.
			return GetType() == obj.GetType() && AreEqual(this, (ExtendedPlayingEntity) obj);
		}

		/// <summary>
		/// DateTimeOffset equality and hashing compare the instant in UTC, so two times with
		/// different offsets for the same moment compare and hash alike.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				int hash = MediaStartPlayTime.GetHashCode();
				hash = (hash * 397) ^ MediaEndPlayTime.GetHashCode();
				hash = (hash * 397) ^ MediaLength.GetHashCode();
				hash = (hash * 397) ^ EntityType.GetHashCode();
				hash = (hash * 397) ^ this.MediaKind.GetHashCode();
				hash = (hash * 397) ^ (Id?.GetHashCode() ?? 0);
				hash = (hash * 397) ^ (MediaId?.GetHashCode() ?? 0);
				return hash;
			}
		}
	}
}
