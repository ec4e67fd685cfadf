/*
 * Converts between SingleAppPlaylist and the IPlaylist/PlaylistEntry model. Toward IPlaylist, each
 * item becomes an entry built from its Id, optionally filled in from an IMediaLibrary; back toward
 * SingleAppPlaylist, each entry's display name and id are resolved through the library when one is
 * given, falling back to the file name of the entry.
 */
using System;
using System.IO;
using System.Linq;

using JetBrains.Annotations;

namespace PelriVel.SingleApp
{
    public static class SingleAppUtils
    {
        [NotNull]
        public static IPlaylist FromSingleAppPlaylist([NotNull] SingleAppPlaylist playlist)
        {
            if (playlist == null)
            {
                throw new ArgumentNullException(nameof(playlist));
            }

            // Without a library the item Id goes in as the first PlaylistEntry argument, with size
            // 0 and empty strings for the rest; Select is deferred until Playlist enumerates it.
            var entries = playlist.Items.Select(i => new PlaylistEntry(i.Id, i.Repeats, 0, string.Empty, string.Empty));
            return new Playlist(entries);
        }

        /// <summary>
        /// Looks each item up by Id, or creates an empty media item from its name and id; SizeKb is
        /// scaled to bytes, so 3 becomes 3072. A null mediaLibrary throws NullReferenceException
        /// once the entries are enumerated.
        /// </summary>
        [NotNull]
        public static IPlaylist FromSingleAppPlaylist([NotNull] SingleAppPlaylist playlist,
                                                      [NotNull] IMediaLibrary mediaLibrary)
        {
            if (playlist == null)
                throw new ArgumentNullException(nameof(playlist));

            var entries = playlist.Items.Select(i =>
            {
                var item = mediaLibrary.GetMediaItem(i.Id) ?? mediaLibrary.CreateEmptyMediaItem(i.Name, i.Id);
                return new PlaylistEntry(item.CoreName, i.Repeats, item.SizeKb * 1024, item.Id, string.Empty);
            });

            return new Playlist(entries);
        }

        /// <summary>
        /// mediaLibrary may be null, in which case names come from file names; the lazy Select is
        /// enumerated right away by SingleAppPlaylist's ToList.
        /// </summary>
        public static SingleAppPlaylist ToSingleAppPlaylist(string name, string id, [NotNull] IPlaylist playlist, [CanBeNull] IMediaLibrary mediaLibrary)
        {
            if (playlist == null)
                throw new ArgumentNullException(nameof(playlist));

            var items = playlist.Entries.Select(e =>
            {
                var (nameAndItem, nameAndId) = GetNameAndId(e, mediaLibrary);
                
                return new SingleAppPlaylistItem(nameAndItem, nameAndId, e.RepeatCount);
            });

            return new SingleAppPlaylist(name, id, items);
        }

        /// <summary>
        /// Resolves by MediaId first, then by the first library item with the same CoreName, then
        /// falls back to the CoreName file name without extension paired with the entry's MediaId;
        /// e.g. "clips/intro.mp4" not in the library gives ("intro", MediaId).
        /// </summary>
        private static (string, string) GetNameAndId(PlaylistEntry e, IMediaLibrary mediaLibrary)
        {
            if (mediaLibrary == null)
            {
                var name = Path.GetFileNameWithoutExtension(e.CoreName);
                return (name, e.MediaId);
            }
            var mediaItem = mediaLibrary.GetMediaItem(e.MediaId);
            if (mediaItem != null)
            {
                return (mediaItem.Name, mediaItem.Id);
            }

            // String == compares ordinally and case-sensitively, so CoreNames differing only in
            // case do not match.
            mediaItem = mediaLibrary.Media.FirstOrDefault(m => m.CoreName == e.CoreName);

            if (mediaItem != null)
            {
                return (mediaItem.Name, mediaItem.Id);
            }

            var fileName = Path.GetFileNameWithoutExtension(e.CoreName);
            return (fileName, e.MediaId);
        }
    }
}
