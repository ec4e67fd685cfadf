/*
 * Downloads the media of the current platform playlist, but only while the cached connection state
 * is Ok and the device is in Crm mode. Each iteration fetches the playlist and passes it to the
 * playlist handler. The handler's result gives the free-space verdict and the list of media to
 * download. Items are then downloaded one at a time, and the playlist is re-fetched at intervals
 * so a stale download can be abandoned. After a fully successful download of a wall-cloud
 * playlist, readiness is reported to the platform once per playlist key, tracked in
 * _lastReportedPlaylist. When space is short, a core log entry is added and an error service media
 * is played instead.
 */
using System;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Downloader;
using PelriVel.Platform;
using PelriVel.Services;
using PelriVel.Wifi;

namespace DorreNex
{
    public class MediaDownloadService : Service
    {
        /// <summary>
        /// The last playlist for which ReportPlaylistReady returned Ok. It is set only on an Ok
        /// response, so a failed report is tried again on the next iteration.
        /// </summary>
        private PlatformPlaylist _lastReportedPlaylist;

        public IMediaPlayer MediaPlayer { get; }
        public IMediaLibrary MediaLibrary { get; }
        public ILogManager LogManager { get; }
        public IMediaDownloader MediaDownloader { get; }
        public IPlatformService PlatformService { get; }
        public IConnectionStateService ConnectionStateService { get; }
        public IPlatformPlaylistHandler PlatformPlaylistHandler { get; }
        public IDeviceModeManager DeviceModeManager { get; }

        public MediaDownloadService(
            IPlatformService platformService,
            IMediaLibrary mediaLibrary,
            IMediaPlayer mediaPlayer,
            ILogManager logService,
            IMediaDownloader mediaDownloader,
            IConnectionStateService connectionStateService,
            IPlatformPlaylistHandler platformPlaylistHandler,
            IDeviceModeManager deviceModeManager,
            TimeSpan updateInterval)
            : base("MediaDownloadService", updateInterval)
        {
            PlatformPlaylistHandler = platformPlaylistHandler;
            ConnectionStateService = connectionStateService;
            PlatformService = platformService;
            MediaDownloader = mediaDownloader;
            MediaLibrary = mediaLibrary;
            MediaPlayer = mediaPlayer;
            LogManager = logService;
            DeviceModeManager = deviceModeManager;
        }

        /// <summary>
        /// RunIteration is public, so the same work can also be triggered outside the service's own
        /// RunMethod call.
        /// </summary>
        protected override Task RunMethod() => RunIteration();

        public async Task RunIteration()
        {
            // Either condition failing skips the whole iteration: no playlist request, no
            // downloads and no report.
            if (ConnectionStateService.CachedConnectionState != NetworkConnectionState.Ok
                || DeviceModeManager.DeviceMode != DeviceMode.Crm)
            {
                return;
            }

            var playlistResponse = await PlatformService.GetPlaylist().ConfigureAwait(false);
            // On a playlist error nothing is downloaded and _lastReportedPlaylist keeps its value.
            if (playlistResponse.IsError)
            {
                Logger.Warn($"Get playlist error: status: {playlistResponse.Status}");
                return;
            }

            var platformPlaylist = playlistResponse.Value;

            var updateResult = await PlatformPlaylistHandler.HandlePlaylist(platformPlaylist).ConfigureAwait(false);

            if (updateResult.IsEnoughFreeSpace)
            {
                var isDownloadOk = await DownloadMedia(platformPlaylist, updateResult).ConfigureAwait(false);
                // DownloadMedia also returns true when there was nothing to download, so an
                // already complete playlist can still be reported ready.
                if (isDownloadOk && platformPlaylist.IsWallCloudPlaylist())
                {
                    // Reports are compared by Key. Example: key A reported, next iteration key A
                    // again gives no report; key B sends a new one.
                    if (_lastReportedPlaylist == null || _lastReportedPlaylist.Key != platformPlaylist.Key)
                    {
                        var response = await PlatformService.ReportPlaylistReady().ConfigureAwait(false);
                        if (response.IsOk)
                        {
                            _lastReportedPlaylist = platformPlaylist;
                        }
                    }
                }
            }
            else
            {
                Logger.Debug("Not enough free space to download new media from playlist");

                // The core log message carries MediaFreeSpaceError with an empty payload. The
                // service media played is UnknownError of the Memory kind.
                var log = Utilities.GetCoreLogMessage(CoreCmdCode.MediaFreeSpaceError, "");
                LogManager.Add(log);
                MediaPlayer.PlayServiceMedia(CoreServiceMediaType.UnknownError, ErrorMediaKind.Memory);
            }
        }

        /// <summary>
        /// Downloads items one by one and returns false if the playlist changed mid-way or any
        /// download threw or failed, which suppresses the ready report.
        /// </summary>
        private async Task<bool> DownloadMedia(PlatformPlaylist platformPlaylist,
            MediaLibraryUpdateResult updateResult)
        {
            // An empty download list counts as success.
            if (updateResult.MediaToDownload.Count == 0)
            {
                return true;
            }

            try
            {
                // checkTime marks the last playlist check, and the playlist is re-fetched only
                // once RunInterval has passed. Example: RunInterval 60 s, items finish at 20 s, 45
                // s and 70 s; only after the third is the playlist checked, and checkTime becomes
                // 70 s.
                var checkTime = Utilities.UtcTime;
                var isAllOk = true;

                foreach (var media in updateResult.MediaToDownload)
                {
                    var downloadTask = MediaDownloader.DownloadMedia(media);

                    // Each download is awaited before the next starts. A failed item does not stop
                    // the loop; it only clears isAllOk.
                    var result = await downloadTask.ResultTask.ConfigureAwait(false);
                    if (result.Result != ResponseResult.Ok)
                    {
                        isAllOk = false;
                    }

                    // PlayCrmPlaylist runs after each successful item of a CRM playlist, not once
                    // at the end.
                    if (result.Result == ResponseResult.Ok && platformPlaylist.IsCrmPlaylist())
                    {
                        MediaPlayer.PlayCrmPlaylist();
                    }

                    var now = Utilities.UtcTime;
                    if (now - checkTime < RunInterval)
                    {
                        continue;
                    }

                    checkTime = now;
                    // A changed playlist stops the remaining downloads and returns false, even if
                    // every earlier item succeeded.
                    var isChanged = await IsPlaylistChanged(platformPlaylist).ConfigureAwait(false);
                    if (isChanged)
                    {
                        Logger.Info("Current playlist has changed, stop previous playlist downloading");
                        return false;
                    }
                }

                return isAllOk;
            }
            catch (Exception e)
            {
                // An exception from the downloader or from the playlist check ends the loop and
                // yields false, logged only at Info level.
                Logger.Info("Download media error: " + e.Message);
                return false;
            }
        }

        private async Task<bool> IsPlaylistChanged(PlatformPlaylist currentPlaylist)
        {
            var playlistResponse = await PlatformService.GetPlaylist().ConfigureAwait(false);
            if (playlistResponse.IsError)
            {
                // A failed re-fetch counts as unchanged, so a request error never cancels the
                // current downloads.
                return false;
            }

            var newPlaylist = playlistResponse.Value;
            // Change is decided by Equals on the whole playlist, while the ready report above
            // compares only Key.
            return currentPlaylist.Equals(newPlaylist) == false;
        }
    }
}
