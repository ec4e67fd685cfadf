/*
 * Pairs a playlist with its info record and gives the pair value equality. Two items holding equal
 * info and equal playlist objects compare equal and hash alike.
 */
using System;
using PelriVel;
using JetBrains.Annotations;

namespace MediaLibrary
{
    public class PlaylistItem : IPlaylistItem, IEquatable<PlaylistItem>
    {
        [NotNull]
        public PlaylistInfo Info { get; }

        [NotNull]
        public IPlaylist Playlist { get; }
             

        public PlaylistItem(IPlaylist playlist, PlaylistInfo info)
        {
            Info = info;
            Playlist = playlist;
        }

        private static bool HaveSameValues(PlaylistItem first, PlaylistItem second)
        {
            // object.Equals handles a null on either side and otherwise uses each type's own
            // Equals.
            return object.Equals(first.Info, second.Info)
                && object.Equals(first.Playlist, second.Playlist);
        }

        public virtual bool Equals(PlaylistItem other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return HaveSameValues(this, other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Here the exact runtime types must match, whereas the typed overload compares values
            // for any PlaylistItem.
            if (GetType() != obj.GetType())
                return false;
            return HaveSameValues(this, (PlaylistItem)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiplication wrap on overflow. With an Info hash of 1 and a
                // Playlist hash of 2, the result is 1 * 397 ^ 2 = 399.
                var hash = Info?.GetHashCode() ?? 0;
                hash = hash * 397 ^ (Playlist?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
