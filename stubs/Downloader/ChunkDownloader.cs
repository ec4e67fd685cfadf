// Stand-in for the Downloader library (not served), written from its callers:
// the downloader that fetches MaxParallelDownloads chunks at once and keeps each checked chunk
// in the download cache until its task is complete, so a download that stops goes on later
// from where it was.
using PelriVel.Downloader;

namespace Downloader
{
    public class ChunkDownloader : BasicDownloader
    {
        public IDownloadCache Cache { get; }

        public ChunkDownloader(DownloaderConfig config, IDownloadCache cache) : base(config, config.MaxParallelDownloads)
        {
            Cache = cache;
        }

        protected override Response LoadChunk(string taskId, int index)
            => Cache.Exists(taskId, index) ? Cache.Load(taskId, index) : null;

        protected override void SaveChunk(string taskId, Response response) => Cache.Save(taskId, response);

        protected override void OnDownloaded(DownloaderTask task)
        {
            var taskId = task.Strategy.GetRequest(0).TaskId;
            Cache.RemoveWithId(taskId);
        }
    }
}
