/*
 * Checks whether a playing entity refers to a given playlist; both arguments must be non-null.
 */
using System;
using System.Collections.Immutable;

namespace PelriVel {
	public static class MediaUtils {
		public static bool AreSame(PlaylistInfo playlistInfo, PlayingEntity playingEntity) {
			if (playingEntity == null) throw new ArgumentNullException(nameof(playingEntity));
			if (playlistInfo == null) throw new ArgumentNullException(nameof(playlistInfo));
			// True only when the entity's type is Playlist and both ids are equal by ordinal
			// string comparison; a null id equals only another null id.
			return playingEntity.EntityType == PlayingEntityType.Playlist && playingEntity.Id == playlistInfo.Id;
		}
	}
}
