using System;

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
    }
}
