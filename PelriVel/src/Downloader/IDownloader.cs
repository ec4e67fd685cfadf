/*
 * Disposable downloader with limits on parallel downloads and re-downloads, a speed reading, and
 * an async Download of a DownloaderTask.
 */
using System;
using System.Threading.Tasks;

namespace PelriVel.Downloader
{
    public interface IDownloader : IDisposable
    {
        uint MaxParallelDownloads { get; }

        uint MaxRedownloadCount { get; }

        float DownloadSpeedKbps { get; }

        Task<DownloadResult> Download(DownloaderTask task);
    }
}
