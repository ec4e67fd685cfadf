/*
 * Starts a media download and returns its IDownloadTask.
 */
using PelriVel.Downloader;

namespace PelriVel.Platform
{
    public interface IMediaDownloader
    {
        IDownloadTask DownloadMedia(DownloadMediaItem args);
    }
}
