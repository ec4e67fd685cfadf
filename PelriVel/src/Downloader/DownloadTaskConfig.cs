using System.Collections.Generic;

namespace PelriVel.Downloader
{
    /// <summary>
    /// What to download (uri, also the task id), with which downloader and chunk strategy.
    /// </summary>
    public sealed class DownloadTaskConfig
    {
        public string Uri { get; }

        public IDownloader Downloader { get; }

        public DownloadStrategyFactory DownloadStrategyFactory { get; }

        public IReadOnlyDictionary<string, string> Headers { get; }

        public int ChunkSizeKb { get; }

        public Priority Priority { get; }

        public bool EnableRedirect { get; }

        /// <summary>
        /// Stored as given; the chunk requests time out by their strategy's own timeout.
        /// </summary>
        public int Timeout { get; }

        public DownloadTaskConfig(
            string uri,
            IDownloader downloader,
            DownloadStrategyFactory downloadStrategyFactory,
            IReadOnlyDictionary<string, string> headers = null,
            int chunkSizeKb = 1024,
            Priority priority = Priority.Low,
            bool enableRedirect = false,
            int timeout = 0)
        {
            Uri = uri;
            Downloader = downloader;
            DownloadStrategyFactory = downloadStrategyFactory;
            Headers = headers;
            ChunkSizeKb = chunkSizeKb;
            Priority = priority;
            EnableRedirect = enableRedirect;
            Timeout = timeout;
        }
    }
}
