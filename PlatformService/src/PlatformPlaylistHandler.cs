/*
 * Applies a platform playlist to the local media library. Incoming items are compared with stored
 * ones to decide what to delete and what to download, and outdated media is deleted first. Next,
 * the CRM playlist or a wall-cloud playlist is updated, depending on the playlist type. Finally,
 * space is freed for the downloads, and the size-sorted download list is returned with the
 * cleaner's result. A wall-cloud playlist is played, and older ones removed, only when
 * synchronization is requested, every wall device reports sync Ok, and the playlist isn't already
 * playing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Platform;
using HttpClientWrapper;

namespace PlatformService
{
    public class PlatformPlaylistHandler : IPlatformPlaylistHandler
    {
        public IMediaPlayer MediaPlayer { get; }
        public IMediaLibrary MediaLibrary { get; }
        public IPlaylistParser PlaylistParser { get; }
        public IDeviceTypeProvider DeviceTypeProvider { get; }
        public PelriVel.Box.IWallManager WallManager { get; }
        public IMediaLibrarySpaceCleaner MediaLibrarySpaceCleaner { get; }

        public PlatformPlaylistHandler(IMediaPlayer mediaPlayer,
                                       IMediaLibrary mediaLibrary,
                                       IMediaLibrarySpaceCleaner mediaLibrarySpaceCleaner,
                                       IPlaylistParser playlistParser,
                                       IDeviceTypeProvider deviceTypeProvider,
                                       PelriVel.Box.IWallManager wallManager)
        {
            WallManager = wallManager;
            MediaPlayer = mediaPlayer;
            MediaLibrary = mediaLibrary;
            PlaylistParser = playlistParser;
            DeviceTypeProvider = deviceTypeProvider;
            MediaLibrarySpaceCleaner = mediaLibrarySpaceCleaner;
        }

        public async Task<MediaLibraryUpdateResult> HandlePlaylist(PlatformPlaylist platformPlaylist)
        {
            var playlist = PlaylistParser.Parse(platformPlaylist);
            // The comparison runs before any deletion, so it sees the library as it was before
            // this call.
            var (mediaToDownload, mediaToDelete) = GetMediaToDownload(platformPlaylist);

            // Media whose hash changed is removed here, before the replacement is queued for
            // download.
            await MediaLibrary.Delete(mediaToDelete).ConfigureAwait(false);

            if (platformPlaylist.IsCrmPlaylist())
                await HandleCrmPlaylist(playlist).ConfigureAwait(false);

            IPlaylistItem updatedWallCloudPlaylist = null;
            bool wallCloudPlaylistIsPlaying = false, wallSyncStatus = false;

            if (platformPlaylist.IsWallCloudPlaylist())
            {
                Logger.Debug($"Update wall-cloud playlist with key: {platformPlaylist.Key}");

                // The wall-cloud playlist is registered under the platform playlist's key.
                updatedWallCloudPlaylist =
                    MediaLibrary.AddCrmPlaylist(playlist, platformPlaylist.Key);

                wallCloudPlaylistIsPlaying =
                    await MediaLibrary.IsPlaying(updatedWallCloudPlaylist.Info).ConfigureAwait(false);

                // A missing wall status or device list counts as not synced. An empty device list
                // counts as synced, since All is true on an empty sequence.
                wallSyncStatus = WallManager.CachedWallStatus?.
                    DeviceStatuses?.All(s => s.IsSyncOk) ?? false;

                // Synchronized is compared to true, so a null value behaves like false and nothing
                // is logged or played.
                if (platformPlaylist.Synchronized == true && !wallSyncStatus)
                {
                    Logger.Info("Can't play wall-cloud playlist since wall is not synced");
                }

                if (platformPlaylist.Synchronized == true && !wallCloudPlaylistIsPlaying && wallSyncStatus)
                {
                    // Only player devices start playback. Other device types still remove old
                    // wall-cloud playlists.
                    if (DeviceTypeProvider.DeviceType == DeviceType.Player)
                        await MediaPlayer.PlayPlaylist(updatedWallCloudPlaylist, 0).ConfigureAwait(false);

                    DeleteOldWallCloudPlaylists(updatedWallCloudPlaylist);
                }

                updatedWallCloudPlaylist = null;
            }

            // Sizes are summed, divided by 1024 and truncated to int before the cleaner is asked
            // for that much room.
            var totalPlaylistSize = (int)(mediaToDownload.Sum(e => e.Media.Size) / 1024);
            var enoughSpace = await MediaLibrarySpaceCleaner
                .CleanUp(playlist, totalPlaylistSize, MediaLibraryCleanOption.AllMedia)
                .ConfigureAwait(false);

            // GetDownloadList sorts mediaToDownload in place, so the list's order changes after
            // this call.
            var downloadList = GetDownloadList(mediaToDownload);

            return new MediaLibraryUpdateResult(downloadList, enoughSpace);
        }

        /// <summary>
        /// The playing entity is read before the library reload so the comparison uses what was
        /// playing beforehand.
        /// </summary>
        public async Task HandleCrmPlaylist(IPlaylist playlist)
        {
            var currentPlayingEntity = await MediaLibrary.GetPlayingEntity().ConfigureAwait(false);

            if (ShouldUpdateCrmPlaylist(playlist, currentPlayingEntity))
            {
                MediaLibrary.Reload();
                Logger.Debug("Update CRM playlist");
                MediaLibrary.AddCrmPlaylist(playlist);

                // When user media is playing, it keeps playing. Any other kind is switched to the
                // CRM playlist.
                if (currentPlayingEntity.MediaKind != MediaKind.User)
                    MediaPlayer.PlayCrmPlaylist();
            }
        }

        /// <summary>
        /// Keeps user playlists, the CRM playlist and the given current playlist, and marks every
        /// other playlist for deletion. The comparisons are by reference. ToList collects the
        /// matches first, so Playlists is not being enumerated while Delete runs.
        /// </summary>
        private void DeleteOldWallCloudPlaylists(IPlaylistItem currentWallCloudPlaylist)
        {
            var oldPlaylists = MediaLibrary.Playlists
                .Where(playlist =>
                {
                    if (MediaLibrary.IsUserPlaylist(playlist.Info.Path))
                        return false;

                    if (playlist == MediaLibrary.GetCrmPlaylist())
                        return false;

                    if (playlist == currentWallCloudPlaylist)
                        return false;

                    return true;
                })
                .ToList();

            MediaLibrary.Delete(oldPlaylists);
        }

        /// <summary>
        /// Update is needed when no CRM playlist exists, when its content differs, or when what is
        /// playing is not that CRM playlist.
        /// </summary>
        public bool ShouldUpdateCrmPlaylist(IPlaylist playlist, PlayingEntity currentPlayingEntity)
        {
            var currentCrmPlaylist = MediaLibrary.GetCrmPlaylist();
            return currentCrmPlaylist == null
                   || !currentCrmPlaylist.Playlist.Equals(playlist)
                   || !MediaUtils.AreSame(currentCrmPlaylist.Info, currentPlayingEntity);
        }

        private List<DownloadMediaItem> GetDownloadList(List<PlatformPlaylistItem> mediaToDownload)
        {
            var sortBySize = new Comparison<PlatformPlaylistItem>((e1, e2) =>
                e1.Media.Size.CompareTo(e2.Media.Size));

            // Sorts ascending, so the smallest media is downloaded first. For sizes 300, 100 and
            // 200, the order becomes 100, 200, 300.
            mediaToDownload.Sort(sortBySize);

            return mediaToDownload.Select(m => new DownloadMediaItem(
                    mediaId: m.MediaId,
                    name: m.Media.Name,
                    coreName: PlaylistParser.GetCoreName(m),
                    hash: m.Media.Hash))
                .ToList();
        }

        public (List<PlatformPlaylistItem>, List<IMediaItem>) GetMediaToDownload (PlatformPlaylist playlist)
        {
            var mediaToDownload = new List<PlatformPlaylistItem>();
            var mediaToDelete = new List<IMediaItem>();
            // Distinct drops repeated items by their equality, so a medium listed twice is queued
            // once.
            var newMedia = playlist.Items.Distinct();

            foreach (var newMediaItem in newMedia)
            {
                var oldMediaItem = MediaLibrary.GetMediaItem(newMediaItem.MediaId);

                // Media that is unknown, or known but missing, is only downloaded, since there is
                // nothing to delete.
                if (oldMediaItem == null || !oldMediaItem.Exists)
                {
                    mediaToDownload.Add (newMediaItem);
                    continue;
                }

                // A hash mismatch replaces the stored item: the new one is downloaded and the old
                // one deleted. Equal hashes mean no action.
                if (newMediaItem.Media.Hash != oldMediaItem.Hash)
                {
                    mediaToDownload.Add(newMediaItem);
                    mediaToDelete.Add(oldMediaItem);
                }
            }

            if (mediaToDelete.Count > 0 || mediaToDownload.Count > 0)
            {
                Logger.Debug("Get media to download: " +
                    $"invalid media count is {mediaToDelete.Count}, " +
                    $"download entry count is {mediaToDownload.Count}");
            }

            return (mediaToDownload, mediaToDelete);
        }
    }
}
