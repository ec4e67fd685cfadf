using System;
using System.CodeDom.Compiler;
using System.Diagnostics;

using Equals.Fody;

namespace PelriVel
{
    /// <summary>
    /// Equality covers entity type, playlist name and media name.
    /// </summary>
    [AddEquals]
    public class CorePlayingEntity : IEquatable<CorePlayingEntity>
    {
        public PlayingEntityType EntityType { get; }

        public string PlaylistName { get; }

        public string MediaName { get; }

        public CorePlayingEntity(PlayingEntityType entityType, string playlistName, string mediaName)
        {
            EntityType = entityType;
            PlaylistName = playlistName;
            MediaName = mediaName;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(CorePlayingEntity left, CorePlayingEntity right)
        {
            if (left.EntityType != right.EntityType) return false;
            if (!Equals(left.PlaylistName, right.PlaylistName)) return false;
            if (!Equals(left.MediaName, right.MediaName)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(CorePlayingEntity other)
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
            return obj.GetType() == GetType() && EqualsInternal(this, (CorePlayingEntity)obj);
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
                return hash;
            }
        }
    }
}
