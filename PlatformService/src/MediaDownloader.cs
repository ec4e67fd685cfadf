/*
 * Downloads a media item to the media library's path for it and registers the item once the
 * download succeeds. DownloadMedia creates the target folder, starts the download and returns the
 * task at once. A background job awaits the same task, adds the item to the library only on an Ok
 * result, logs the outcome and disposes the task.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Downloader;
using PelriVel.Platform;
using static PelriVel.Utilities;

namespace PlatformService
{
    /// <summary>
    /// Handles all medias downloading
    /// </summary>
    public class MediaDownloader : IMediaDownloader
    {
        public IMediaLibrary MediaLibrary { get; }

        public IPlatformDownloadService PlatformDownloadService { get; }


        public MediaDownloader(IMediaLibrary mediaLibrary, IPlatformDownloadService platformDownloadService)
        {
            MediaLibrary = mediaLibrary;
            PlatformDownloadService = platformDownloadService;
        }

        public IDownloadTask DownloadMedia(DownloadMediaItem args)
        {
            var path = MediaLibrary.GetMediaItemPath(args.CoreName);
            CreateDirectory(Path.GetDirectoryName(path));

            var task = PlatformDownloadService.DownloadMedia(args.Id, path);

            // Not awaited: DownloadMediaInner disposes the returned task when the download ends,
            // so callers should not use the task after it completes.
            Task.Run(() => DownloadMediaInner(args, task));

            return task;
        }

        private async Task<ResponseResult> DownloadMediaInner(DownloadMediaItem args, IDownloadTask task)
        {
            // The path is computed again from CoreName; it matches the one used for the download
            // only if the library maps the name the same way both times.
            var path = MediaLibrary.GetMediaItemPath(args.CoreName);

            using (task)
            {
                var result = await task.ResultTask.ConfigureAwait(false);
                if (result.Result == ResponseResult.Ok)
                {
                    var addMediaArgs = new AddMediaItemArgs(path, args.Id, args.Name, args.Hash);
                    await MediaLibrary.AddMediaItem(addMediaArgs).ConfigureAwait(false);
                }

                LogIfNeeded(nameof(DownloadMedia), result);
                return result.Result;
            }
        }
    }
}
