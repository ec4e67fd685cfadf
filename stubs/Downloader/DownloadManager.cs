// Stand-in for the Downloader library (not served), written from its callers:
// queues downloads by priority (highest first), runs MaxParallelTasks of them at once with the
// downloader each names, finds them by uri and cancels them. A download to a file goes to a
// temporary file first and is moved to its place once it is complete.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Downloader;

namespace Downloader
{
    public class DownloadManager : IDownloadManager
    {
        private readonly object _lock = new object();
        private readonly List<(DownloadTask Task, Func<DownloadResult, Task> OnDone)> _queue = new List<(DownloadTask, Func<DownloadResult, Task>)>();
        private readonly Dictionary<string, DownloadTask> _tasks = new Dictionary<string, DownloadTask>();
        private int _running;

        public string TempDownloadFolderPath { get; }

        public int MaxParallelTasks { get; }

        public IDownloaderFreeSpaceManager FreeSpaceManager { get; }

        public IDownloadCache Cache { get; }

        public DownloadManager(DownloadManagerConfig config, IDownloaderFreeSpaceManager freeSpaceManager, IDownloadCache cache)
        {
            TempDownloadFolderPath = config.TempDownloadFolderPath;
            MaxParallelTasks = Math.Max(1, config.MaxParallelTasks);
            FreeSpaceManager = freeSpaceManager;
            Cache = cache;
            Directory.CreateDirectory(TempDownloadFolderPath);
        }

        public bool IsLoading(string uri)
        {
            lock (_lock) return _tasks.ContainsKey(uri);
        }

        public IDownloadTask FindTask(string uri)
        {
            lock (_lock) return _tasks.TryGetValue(uri, out var task) ? task : null;
        }

        public void Cancel(IDownloadTask task)
        {
            if (!(task is DownloadTask downloadTask))
            {
                return;
            }

            List<(DownloadTask Task, Func<DownloadResult, Task> OnDone)> queued;
            lock (_lock)
            {
                queued = _queue.Where(q => q.Task == downloadTask).ToList();
                _queue.RemoveAll(q => q.Task == downloadTask);
                if (queued.Count > 0)
                {
                    _tasks.Remove(downloadTask.Uri);
                }
            }

            downloadTask.Cancel();
            foreach (var (_, onDone) in queued)
            {
                var result = new DownloadResult(ResponseResult.Canceled, "Canceled", 0, 0);
                onDone(result);
                downloadTask.Complete(result);
            }
        }

        public IDownloadTask Download(DownloadTaskConfig config, Stream output, bool leaveOutputOpen = true)
        {
            return Enqueue(config, output, result =>
            {
                if (!leaveOutputOpen)
                {
                    output.Dispose();
                }

                return Task.CompletedTask;
            });
        }

        public IDownloadTask Download(DownloadTaskConfig config, string outputFilename, string tempFilePath = null)
        {
            var name = Utilities.ComputeMd5Hash(config.Uri).GetHexHash() + ".tmp";
            var tempPath = tempFilePath ?? Path.Combine(TempDownloadFolderPath, name);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(tempPath)));
            var output = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.Read);
            return Enqueue(config, output, result =>
            {
                output.Dispose();
                if (result.Result == ResponseResult.Ok)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFilename)));
                    File.Move(tempPath, outputFilename, true);
                }
                else
                {
                    File.Delete(tempPath);
                }

                return Task.CompletedTask;
            });
        }

        private IDownloadTask Enqueue(DownloadTaskConfig config, Stream output, Func<DownloadResult, Task> onDone)
        {
            var task = new DownloadTask(config, output);
            lock (_lock)
            {
                _tasks[config.Uri] = task;
                _queue.Add((task, onDone));
            }

            StartNext();
            return task;
        }

        private void StartNext()
        {
            (DownloadTask Task, Func<DownloadResult, Task> OnDone) next;
            lock (_lock)
            {
                if (_running >= MaxParallelTasks || _queue.Count == 0)
                {
                    return;
                }

                // The first of the highest priority, so equal priorities keep their order.
                next = _queue.OrderByDescending(q => q.Task.Priority).First();
                _queue.Remove(next);
                _running++;
            }

            Task.Run(() => Run(next.Task, next.OnDone));
        }

        private async Task Run(DownloadTask task, Func<DownloadResult, Task> onDone)
        {
            DownloadResult result;
            try
            {
                if (FreeSpaceManager.ShouldShrinkChunkDatabase(TempDownloadFolderPath))
                {
                    Cache.Drop();
                }

                task.OnStarted();
                var strategy = task.Config.DownloadStrategyFactory(task.Uri, task.ChunkSizeKb);
                var downloaderTask = new DownloaderTask(task.Uri, strategy, task.Output, task.CancellationToken, task.OnProgress);
                result = await task.Config.Downloader.Download(downloaderTask).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                result = new DownloadResult(ResponseResult.Error, ex.Message, 0, 0);
            }

            try
            {
                await onDone(result).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                result = new DownloadResult(ResponseResult.Error, ex.Message, result.RedownloadCount, result.ReadyChunkCount);
            }

            lock (_lock)
            {
                if (_tasks.TryGetValue(task.Uri, out var current) && current == task)
                {
                    _tasks.Remove(task.Uri);
                }

                _running--;
            }

            task.Complete(result);
            StartNext();
        }

        public void Dispose()
        {
            List<DownloadTask> tasks;
            lock (_lock) tasks = _tasks.Values.ToList();
            foreach (var task in tasks)
            {
                Cancel(task);
            }
        }
    }
}
