/*
 * Serves media uploads that an app starts over a data-upload connection. A start request is parsed
 * and its token checked, then DownloadMedia runs in the background. It frees library space if
 * needed, starts a download-manager task that pulls chunks back over the same connection, adds the
 * finished file to the media library and reports the outcome on the connection. Each connection is
 * mapped to its running task so that a cancel from that connection stops only its own download.
 * The latest task is also kept as the source of progress for chunk requests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using PelriVel;
using PelriVel.Downloader;
using PelriVel.SingleApp;

namespace SingleAppService
{
    public class MediaUploadServer : DataUploadServer
    {
        /// <summary>
        /// Holds the most recently started download. GetProgress reads it for every strategy, so
        /// the progress sent with chunk requests comes from the latest download, whichever
        /// connection started it.
        /// </summary>
        private IDownloadTask _currentDownloadTask;

        /// <summary>
        /// Entries are added under _addDownloadLock and removed when their task finishes.
        /// </summary>
        private readonly ConcurrentDictionary<IDataUploadConnection, IDownloadTask> _connectionDownloadTasks =
            new ConcurrentDictionary<IDataUploadConnection, IDownloadTask>();

        public IExternalMediaHandler ExternalMediaHandler { get; }

        public IMediaLibrarySpaceCleaner MediaLibrarySpaceCleaner { get; }

        /// <summary>
        /// Serializes the check, cancel and start sequence in DownloadMedia, so two requests for
        /// the same Id cannot both see no running task and start one.
        /// </summary>
        private readonly object _addDownloadLock = new object();

        public MediaUploadServer(
            IExternalMediaHandler externalMediaHandler,
            ITokenHandler tokenProvider,
            IDownloadManager downloadManager,
            IDownloader downloader,
            IMediaLibrarySpaceCleaner mediaLibrarySpaceCleaner,
            X509Certificate certificate,
            DataUploadServerConfig config,
            int port)
            : base(config, tokenProvider, downloadManager, downloader, certificate, port)
        {
            ExternalMediaHandler = externalMediaHandler;
            MediaLibrarySpaceCleaner = mediaLibrarySpaceCleaner;
        }

        protected override void OnStartDownloadRequest(object sender, string json)
        {
            var connection = (IDataUploadConnection)sender;
            try
            {
                var request = Utilities.DeserializeJson<StartUploadMediaMessage>(json);
                if (!TokenHandler.IsValid(request.Token))
                {
                    Logger.Debug("Media upload canceled: invalid token");
                    connection.ReportFinish(DataUploadResult.Error, request.Filename, "Invalid token");
                    return;
                }

                // The download runs on the thread pool, so this handler returns without waiting
                // for it.
                Task.Run(() => DownloadMedia(connection, request));
            }
            catch (Exception e)
            {
                Logger.Debug($"Start media download error: {e.Message}");
                // The filename is empty here because parsing may have failed before any request
                // existed.
                connection.ReportFinish(DataUploadResult.Error, string.Empty, e.Message);
            }
        }

        protected override void OnUploadCanceled(object sender, EventArgs e)
        {
            Logger.Info("Cancel media upload");
            // Only the download started by the connection that sent the cancel is cancelled.
            if (_connectionDownloadTasks.TryGetValue((IDataUploadConnection)sender, out var downloadTask))
            {
                DownloadManager.Cancel(downloadTask);
            }
        }

        private float GetProgress() => _currentDownloadTask.Progress;

        private async Task DownloadMedia(IDataUploadConnection connection, StartUploadMediaMessage request)
        {
            try
            {
                // Integer division rounds the size down to whole KB, so 2047 bytes counts as 1 KB.
                var mediaSizeKb = request.Size / 1024;
                var cleanupPossibility =
                    await MediaLibrarySpaceCleaner.IsCleanUpPossible(null, mediaSizeKb, MediaLibraryCleanOption.OnlyCmsMedia).ConfigureAwait(false);
                if (cleanupPossibility.IsCleanUpNeeded)
                {
                    // Cleanup runs whenever it is reported as needed, before the check below
                    // decides whether the upload can go ahead at all.
                    await MediaLibrarySpaceCleaner.CleanUp(null, mediaSizeKb, MediaLibraryCleanOption.OnlyCmsMedia).ConfigureAwait(false);
                }

                if (!cleanupPossibility.IsCleanUpPossible)
                {
                    Logger.Info("Not enough free space to upload media");
                    connection.ReportFinish(DataUploadResult.NotEnoughSpace, request.Filename, "Not enough free space");
                    return;
                }

                // GetProgress is passed as a delegate, so it reads _currentDownloadTask each time
                // a chunk is requested, not when the factory is created.
                var strategyFactory = AppDownloadMediaStrategy.Factory(connection, request, GetProgress);
                var mediaPath = ExternalMediaHandler.GetMediaPath(request.Id);
                Logger.Info($"App request: upload media to {mediaPath}");
                IDownloadTask downloadTask;
                lock (_addDownloadLock)
                {
                    if (DownloadManager.IsLoading(request.Id))
                    {
                        // A running download for the same media Id is canceled, so the new upload
                        // takes its place.
                        DownloadManager.Cancel(DownloadManager.FindTask(request.Id));
                    }

                    var chunkSizeKb = GetChunkSize(request.Size);
                    var downloadTaskConfig = new DownloadTaskConfig(request.Id, Downloader, strategyFactory, null, chunkSizeKb);
                    // Both the shared current task and the per-connection entry are set inside the
                    // lock, together with the start.
                    downloadTask = _currentDownloadTask = DownloadManager.Download(downloadTaskConfig, mediaPath, null);
                    _connectionDownloadTasks[connection] = downloadTask;
                }

                var result = await downloadTask.ResultTask.ConfigureAwait(false);
                // Removing by key and value deletes the entry only if it still points to this
                // task, so a newer download registered by the same connection is kept.
                _connectionDownloadTasks.TryRemove(new KeyValuePair<IDataUploadConnection, IDownloadTask>(connection, downloadTask));
                if (result.Result == ResponseResult.Ok)
                {
                    // The file is added to the library only on success; other results are just
                    // reported, and a failure to add it is reported instead of the result.
                    if (!await AddDownloadedMedia(mediaPath).ConfigureAwait(false))
                    {
                        return;
                    }
                }

                // GetDataUploadResult in the base class maps the download result to the code
                // reported to the app.
                var dataUploadResult = GetDataUploadResult(result.Result);
                Logger.Info($"App download media result: {dataUploadResult}, message: {result.Message}");
                connection.ReportFinish(dataUploadResult, request.Filename, result.Message);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Download media through tcp channel error");
                // Any exception, including one from cleanup or from adding the media, is reported
                // to the app as Error with its message.
                connection.ReportFinish(DataUploadResult.Error, request.Filename, e.Message);
            }

            // Returns false after it has already reported the error, so the caller returns without
            // sending a second report.
            async Task<bool> AddDownloadedMedia(string mediaPath)
            {
                var addMediaArgs = new AddMediaItemArgs(mediaPath, request.Id, request.Filename, request.Hash, request.AdditionalInfo);
                var decryptionResult = await ExternalMediaHandler.AddMedia(addMediaArgs).ConfigureAwait(false);
                if (decryptionResult.DecryptionResult.IsError)
                {
                    var warn = $"Downloaded media handling error: {decryptionResult.DecryptionResult}";
                    Logger.Warn(warn);
                    connection.ReportFinish(DataUploadResult.Error, request.Filename, warn);
                }

                return !decryptionResult.DecryptionResult.IsError;
            }
        }

        /// <summary>
        /// Nothing runs in the background here; all work is driven by connection events.
        /// </summary>
        protected override Task RunMethod() => Task.CompletedTask;

        protected override void Dispose(bool disposing)
        {
            // Only the latest download task is disposed here; earlier ones are not referenced by
            // this class.
            _currentDownloadTask?.Dispose();
            base.Dispose(disposing);
        }
    }
}
