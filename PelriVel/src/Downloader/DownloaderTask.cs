using System;
using System.IO;
using System.Threading;

namespace PelriVel.Downloader
{
    /// <summary>
    /// The work a download manager hands to an IDownloader: fetch every chunk the strategy
    /// describes into the output, reporting progress, until done or canceled.
    /// </summary>
    public sealed class DownloaderTask
    {
        public string TaskId { get; }

        public IDownloadStrategy Strategy { get; }

        public Stream Output { get; }

        public CancellationToken CancellationToken { get; }

        public Action<float> ProgressChanged { get; }

        public DownloaderTask(string taskId, IDownloadStrategy strategy, Stream output, CancellationToken cancellationToken, Action<float> progressChanged = null)
        {
            TaskId = taskId;
            Strategy = strategy;
            Output = output;
            CancellationToken = cancellationToken;
            ProgressChanged = progressChanged;
        }
    }
}
