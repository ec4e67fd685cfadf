/*
 * Holds the four path and name settings of the media library and lets a distribution config
 * override some of them in place. Values come from the four-argument constructor, and
 * ApplyDistroConfig can later replace a setting, but only when the incoming value is non-empty.
 */
using PelriVel;
using JetBrains.Annotations;

namespace MediaLibrary
{
    public class MediaLibraryConfig
    {
        [NotNull]
        [NonEmptyString]
        public string PlaylistPath { get; private set; }


        [CanBeNull]
        public string CrmPlaylistCoreName { get; set; }

        [NotNull]
        [NonEmptyString]
        public string MediaPath { get; private set; }

        [NotNull]
        [NonEmptyString]
        public string CrmMediaSubPath { get; private set; }

        /// <summary>
        /// Leaves all four properties null until something assigns them.
        /// </summary>
        public MediaLibraryConfig() { }

        public MediaLibraryConfig([NotNull] [NonEmptyString] string playlistPath,
            [NotNull] [NonEmptyString] string crmPlaylistCoreName,
            [NotNull] [NonEmptyString] string mediaPath, [NotNull] [NonEmptyString] string crmMediaSubPath)
        {
            PlaylistPath = playlistPath;
            CrmPlaylistCoreName = crmPlaylistCoreName;
            MediaPath = mediaPath;
            CrmMediaSubPath = crmMediaSubPath;
        }

        public void ApplyDistroConfig(DistroConfig distroConfig)
        {
            // The null-conditional chain turns a null config or a missing section into a no-op, so
            // an empty override never blanks an existing path. CrmPlaylistCoreName is not changed
            // by this method.
            if (!string.IsNullOrEmpty(distroConfig?.Media?.Path))
            {
                MediaPath = distroConfig.Media.Path;
            }

            if (!string.IsNullOrEmpty(distroConfig?.Media?.MediaCrm))
            {
                CrmMediaSubPath = distroConfig.Media.MediaCrm;
            }

            if (!string.IsNullOrEmpty(distroConfig?.Playlists?.Path))
            {
                PlaylistPath = distroConfig.Playlists.Path;
            }

            if (!string.IsNullOrEmpty(distroConfig?.Playlists?.Path))
            {
                PlaylistPath = distroConfig.Playlists.Path;
            }
        }
    }
}
