// Stand-in for the Downloader library (not served), written from its callers:
// one download queued in the download manager; disposing it cancels it if still running.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PelriVel.Downloader;

namespace Downloader
{
    public class DownloadTask : IDownloadTask
    {
        private readonly TaskCompletionSource<DownloadResult> _result =
            new TaskCompletionSource<DownloadResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public DownloadTaskConfig Config { get; }

        public Priority Priority => Config.Priority;

        public float Progress { get; private set; }

        public string Uri => Config.Uri;

        public Stream Output { get; }

        public int ChunkSizeKb => Config.ChunkSizeKb;

        public int ReadyChunkCount { get; private set; }

        public DownloadStatus Status { get; private set; } = DownloadStatus.Downloading;

        public Task<DownloadResult> ResultTask => _result.Task;

        public DownloadStrategyFactory StrategyFactory => Config.DownloadStrategyFactory;

        public event EventHandler<DownloadResult> DownloadCompleted;

        public event EventHandler<float> ProgressChanged;

        public event EventHandler DownloadStarted;

        internal CancellationToken CancellationToken => _cancellation.Token;

        public DownloadTask(DownloadTaskConfig config, Stream output)
        {
            Config = config;
            Output = output;
        }

        internal void OnStarted() => DownloadStarted?.Invoke(this, EventArgs.Empty);

        internal void OnProgress(float progress)
        {
            Progress = progress;
            ProgressChanged?.Invoke(this, progress);
        }

        internal void Complete(DownloadResult result)
        {
            ReadyChunkCount = result.ReadyChunkCount;
            Status = result.Result == ResponseResult.Ok ? DownloadStatus.Ok
                   : result.Result == ResponseResult.Canceled ? DownloadStatus.Canceled
                   : DownloadStatus.Error;
            if (_result.TrySetResult(result))
            {
                DownloadCompleted?.Invoke(this, result);
            }
        }

        internal void Cancel()
        {
            try
            {
                _cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            if (!_result.Task.IsCompleted)
            {
                Cancel();
            }
        }
    }
}
