/*
 * Declares download Priority and DownloadStatus, plus a disposable task. The task exposes
 * priority, progress, URI, output stream, chunk size, ready-chunk count, status, a ResultTask to
 * await, and events for start, progress and completion.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace PelriVel.Downloader
{
    public enum Priority
    {
        Low,
        Normal,
        High
    }

    public enum DownloadStatus
    {
        Ok,
        Error,
        Canceled,
        /// <summary>
        /// Set explicitly to 4, so no member has the value 3.
        /// </summary>
        Downloading = 4
    }

    public interface IDownloadTask : IDisposable
    {
        Priority Priority { get; }

        float Progress { get; }

        string Uri { get; }

        Stream Output { get; }

        event EventHandler<DownloadResult> DownloadCompleted;

        event EventHandler<float> ProgressChanged;

        event EventHandler DownloadStarted;

        int ChunkSizeKb { get; }

        int ReadyChunkCount { get; }

        DownloadStatus Status { get; }

        Task<DownloadResult> ResultTask { get; }

        DownloadStrategyFactory StrategyFactory { get; }
    }
}
