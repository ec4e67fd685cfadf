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

        public DownloadTaskConfig(
            string uri,
            IDownloader downloader,
            DownloadStrategyFactory downloadStrategyFactory,
            IReadOnlyDictionary<string, string> headers = null,
            int chunkSizeKb = 1024,
            Priority priority = Priority.Low,
            bool enableRedirect = false)
        {
            Uri = uri;
            Downloader = downloader;
            DownloadStrategyFactory = downloadStrategyFactory;
            Headers = headers;
            ChunkSizeKb = chunkSizeKb;
            Priority = priority;
            EnableRedirect = enableRedirect;
        }
    }
}
