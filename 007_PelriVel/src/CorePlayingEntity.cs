using System;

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
    }
}
