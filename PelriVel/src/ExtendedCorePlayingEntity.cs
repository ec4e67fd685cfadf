using System;
using System.CodeDom.Compiler;
using System.Diagnostics;

namespace PelriVel
{
    /// <summary>
    /// Adds playlist position and media start time to the base playing entity; equality covers
    /// these fields too.
    /// </summary>
    [Equals]
    public class ExtendedCorePlayingEntity : CorePlayingEntity, IEquatable<ExtendedCorePlayingEntity>
    {
        public int PlaylistPosition { get; }
        public DateTimeOffset MediaStartPlayTime { get; }

        public ExtendedCorePlayingEntity(
            PlayingEntityType entityType,
            string playlistName,
            string mediaName,
            int playlistPosition,
            DateTimeOffset mediaStartPlayTime)
            : base(entityType, playlistName, mediaName)
        {
            PlaylistPosition = playlistPosition;
            MediaStartPlayTime = mediaStartPlayTime;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(ExtendedCorePlayingEntity left, ExtendedCorePlayingEntity right)
        {
            if (left.EntityType != right.EntityType) return false;
            if (!Equals(left.PlaylistName, right.PlaylistName)) return false;
            if (!Equals(left.MediaName, right.MediaName)) return false;
            if (!Equals(left.PlaylistPosition, right.PlaylistPosition)) return false;
            if (!Equals(left.MediaStartPlayTime, right.MediaStartPlayTime)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(ExtendedCorePlayingEntity other)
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
            return obj.GetType() == GetType() && EqualsInternal(this, (ExtendedCorePlayingEntity)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = (hash * 397) ^ this.EntityType.GetHashCode();
                hash = (hash * 397) ^ (PlaylistName?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (MediaName?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ this.PlaylistPosition.GetHashCode();
                hash = (hash * 397) ^ this.MediaStartPlayTime.GetHashCode();
                return hash;
            }
        }
    }
}
