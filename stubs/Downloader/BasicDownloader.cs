// Stand-in for the Downloader library (not served), written from its callers:
// fetches the chunks a strategy describes, one at a time, checks each by the strategy (hash),
// fetches a bad chunk again up to MaxRedownloadCount times and writes the chunks in order.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PelriVel.Downloader;

namespace Downloader
{
    public class BasicDownloader : IDownloader
    {
        public uint MaxParallelDownloads { get; }

        public uint MaxRedownloadCount { get; }

        public float DownloadSpeedKbps { get; private set; }

        public BasicDownloader(DownloaderConfig config) : this(config, 1)
        {
        }

        protected BasicDownloader(DownloaderConfig config, uint maxParallelDownloads)
        {
            MaxParallelDownloads = Math.Max(1, maxParallelDownloads);
            MaxRedownloadCount = config.MaxRedownloadCount;
        }

        public async Task<DownloadResult> Download(DownloaderTask task)
        {
            var ready = 0;
            var redownloads = 0;
            try
            {
                var count = await task.Strategy.GetChunkCount().ConfigureAwait(false);
                var stopwatch = Stopwatch.StartNew();
                long bytes = 0;
                for (var first = 0; first < count; first += (int)MaxParallelDownloads)
                {
                    var batch = Enumerable.Range(first, Math.Min((int)MaxParallelDownloads, count - first))
                                          .Select(index => GetChunk(task, index));
                    foreach (var (response, repeats) in await Task.WhenAll(batch).ConfigureAwait(false))
                    {
                        redownloads += repeats;
                        if (response.Result != ResponseResult.Ok)
                        {
                            return new DownloadResult(response.Result, response.Message, redownloads, ready);
                        }

                        await task.Output.WriteAsync(response.Data, 0, response.Data.Length, task.CancellationToken).ConfigureAwait(false);
                        bytes += response.Data.Length;
                        ready++;
                        task.ProgressChanged?.Invoke((float)ready / count);
                    }

                    DownloadSpeedKbps = (float)(bytes / 1024.0 / Math.Max(stopwatch.Elapsed.TotalSeconds, 0.001));
                }

                await task.Output.FlushAsync().ConfigureAwait(false);
                OnDownloaded(task);
                return new DownloadResult(ResponseResult.Ok, "", redownloads, ready);
            }
            catch (OperationCanceledException)
            {
                return new DownloadResult(ResponseResult.Canceled, "Canceled", redownloads, ready);
            }
            catch (Exception ex)
            {
                return new DownloadResult(ResponseResult.Error, ex.Message, redownloads, ready);
            }
        }

        /// <summary>
        /// The chunk and how many times it was fetched again.
        /// </summary>
        private async Task<(Response, int)> GetChunk(DownloaderTask task, int index)
        {
            var request = task.Strategy.GetRequest(index);
            var cached = LoadChunk(request.TaskId, index);
            if (cached != null && task.Strategy.IsReponseOk(cached))
            {
                return (cached, 0);
            }

            Response response = null;
            for (var attempt = 0; attempt <= MaxRedownloadCount; attempt++)
            {
                if (attempt > 0)
                {
                    request = task.Strategy.GetRequest(index);
                }

                response = await request.Download(task.CancellationToken).ConfigureAwait(false);
                if (response.Result == ResponseResult.Canceled || task.CancellationToken.IsCancellationRequested)
                {
                    return (Response.Canceled(index), attempt);
                }

                if (response.Result == ResponseResult.Ok)
                {
                    if (task.Strategy.IsReponseOk(response))
                    {
                        SaveChunk(request.TaskId, response);
                        return (response, attempt);
                    }

                    response = Response.Error($"Chunk {index} doesn't match its hash");
                }
            }

            return (response, (int)MaxRedownloadCount);
        }

        protected virtual Response LoadChunk(string taskId, int index) => null;

        protected virtual void SaveChunk(string taskId, Response response)
        {
        }

        protected virtual void OnDownloaded(DownloaderTask task)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
