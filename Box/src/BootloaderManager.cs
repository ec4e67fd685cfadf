/*
 * Queues bootloader writes per device serial number and runs them one at a time on a background
 * loop that the constructor starts. WriteBootloader posts tasks to a dataflow buffer and also
 * copies them into an immutable queue, which is used for display and time estimates. The loop
 * takes each task and asks the core service to start the write. It then polls the write status
 * every RequestInterval, storing each status per serial in Results and refreshing
 * ExpectedWriteTime. Cancel swaps in an empty buffer, WaitAllTasks waits until the loop finds the
 * buffer empty, and the package version is cached for a minute.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Box;
using Nito.AsyncEx;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks.Dataflow;
using TimeQueue;

namespace Box
{
    public class BootloaderManager : IBootloaderManager
    {
        /// <summary>
        /// Delay before the first status request and between later polls; it is also roughly the
        /// interval over which UpdateExpectedTime measures progress.
        /// </summary>
        public static readonly TimeSpan RequestInterval = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Replaced as a whole under _resultsLockObject rather than changed in place, so a caller
        /// holding Results keeps a consistent snapshot.
        /// </summary>
        private ImmutableDictionary<string, WriteBootloaderStatus> _results;
        /// <summary>
        /// Not readonly because Cancel replaces it; the loop reads the field again on each pass, so
        /// after a swap it receives from the new buffer.
        /// </summary>
        private BufferBlock<BootloaderTask> _tasks ;
        /// <summary>
        /// Holds the waiting tasks in posting order, guarded by _lockObject; the loop dequeues the
        /// head when it receives a task, so the running task is in CurrentTask, not here.
        /// </summary>
        private ImmutableQueue<BootloaderTask> _taskQueue;
        /// <summary>
        /// Recent per-task write-time samples, averaged in UpdateExpectedTime.
        /// </summary>
        private readonly TimeQueue<TimeSpan> _expectedTimeQueue;

        /// <summary>
        /// Cached version and the time it was read; an empty version forces a fresh read on the
        /// next GetBootloaderPackageVersion.
        /// </summary>
        private string _bootloaderPackageVersion = "";
        private DateTimeOffset _versionUpdateTime = DateTimeOffset.MinValue;

        /// <summary>
        /// Reset by WriteBootloader and set by the loop whenever it finds the buffer empty, so
        /// WaitAllTasks completes once queued work has drained.
        /// </summary>
        private readonly AsyncManualResetEvent _tasksCompleteEvent = new AsyncManualResetEvent();
        private readonly object _lockObject = new object();
        private readonly object _resultsLockObject = new object();

        public ICoreService CoreService { get; }
        public IPackageManager PackageManager { get; }
        public string BootloaderFilePath { get; }
        public string BootloaderPackageName { get; }

        public IReadOnlyDictionary<string, WriteBootloaderStatus> Results => _results;

        public int TaskCount => _tasks.Count;

        public IEnumerable<BootloaderTask> TaskQueue => _taskQueue;

        public BootloaderTask CurrentTask { get; private set; }

        public TimeSpan ExpectedWriteTime { get; private set; }

        public BootloaderManager(ICoreService coreService, IPackageManager packageManager, BootloaderManagerConfig config)
        {
            CoreService = coreService;
            PackageManager = packageManager;

            BootloaderFilePath = config.BootloaderFilePath;
            BootloaderPackageName = config.BootloaderPackageName;

            _results = ImmutableDictionary<string, WriteBootloaderStatus>.Empty;
            _taskQueue = ImmutableQueue<BootloaderTask>.Empty;

            _tasks = new BufferBlock<BootloaderTask>();
            _expectedTimeQueue = new TimeQueue<TimeSpan>(64);
            // Starts the endless processing loop on the thread pool; it is not awaited.
            Task.Run(WriteBootloaderCycle);
        }

        public void WriteBootloader(string path, IReadOnlyCollection<string> deviceSerialNumbers)
        {
            // An empty list returns before resetting the completion event, so a pending
            // WaitAllTasks is not held up.
            if (deviceSerialNumbers.Count == 0)
            {
                return;
            }

            _tasksCompleteEvent.Reset();

            // Posting and enqueueing under the same lock as Cancel and the loop's dequeue keeps
            // the buffer and the display queue in the same order.
            lock (_lockObject)
            {
                foreach (string id in deviceSerialNumbers)
                {
                    BootloaderTask task = new BootloaderTask(id, path);
                    _tasks.Post(task);
                    _taskQueue = _taskQueue.Enqueue(task);
                }
            }
        }

        private async Task WriteBootloaderCycle()
        {
            while (true)
            {
                try
                {
                    // Checked before each wait, once the previous task has finished; signalling
                    // here releases WaitAllTasks.
                    if (_tasks.Count == 0)
                    {
                        _tasksCompleteEvent.Set();
                    }

                    // When Cancel completes the buffer being awaited, this throws; the catch logs
                    // it and the next pass receives from the new buffer.
                    var task = await _tasks.ReceiveAsync().ConfigureAwait(false);
                    CurrentTask = task;

                    lock (_lockObject)
                    {
                        _taskQueue = _taskQueue.Dequeue();
                    }

                    // The returned status is not used here; WriteBootloaderInner has already
                    // recorded the outcome in Results.
                    await WriteBootloaderInner(CurrentTask.BootloaderPath, CurrentTask.DeviceSerialNumber).ConfigureAwait(false);

                    CurrentTask = null;
                }
                catch (Exception ex)
                {
                    CurrentTask = null;
                    Logger.Info(ex, "Write bootloader error");
                }
            }
        }

        /// <summary>
        /// Starts the write and follows it to a final state, which it returns. Every path except a
        /// null status from the core stores a status for the serial. Exceptions are caught here and
        /// recorded as UnknownError with progress 1, so they do not reach the loop.
        /// </summary>
        private async Task<BootloaderStatus> WriteBootloaderInner(string path, string deviceSerialNumber)
        {
            try
            {
                StartBootloadStatus startStatus = await CoreService.WriteBootloader(path, deviceSerialNumber).ConfigureAwait(false);

                // A busy core is recorded as CoreBusy with zero progress, and the task is
                // not retried.
                if (startStatus == StartBootloadStatus.Busy)
                {
                    Logger.Info("Can't write bootloader because core is busy");
                    UpdateStatus(deviceSerialNumber, new WriteBootloaderStatus(BootloaderStatus.CoreBusy, 0));
                    return BootloaderStatus.CoreBusy;
                }

                if (startStatus == StartBootloadStatus.Error)
                {
                    Logger.Info("Write bootloader error");
                    UpdateStatus(deviceSerialNumber, new WriteBootloaderStatus(BootloaderStatus.UnknownError, 0));
                    return BootloaderStatus.UnknownError;
                }

                await Task.Delay(RequestInterval).ConfigureAwait(false);
                WriteBootloaderStatus status = await CoreService.GetBootloaderStatus().ConfigureAwait(false);

                // A null status leaves the previously stored result for this device unchanged.
                if (status == null)
                {
                    return BootloaderStatus.UnknownError;
                }

                UpdateStatus(deviceSerialNumber, status);

                // Polls until the core reports a state other than Running. Each round measures
                // the progress gained over one interval.
                while (status.Status == BootloaderStatus.Running)
                {
                    DateTime startTime = DateTime.UtcNow;
                    float startProgress = status.Progress;

                    await Task.Delay(RequestInterval).ConfigureAwait(false);
                    status = await CoreService.GetBootloaderStatus().ConfigureAwait(false);

                    if (status == null)
                    {
                        return BootloaderStatus.UnknownError;
                    }

                    // The elapsed time covers the delay and the status request together.
                    TimeSpan deltaTime = DateTime.UtcNow - startTime;
                    float deltaProgress = status.Progress - startProgress;
                    UpdateExpectedTime(deltaProgress, status.Progress, deltaTime);
                    UpdateStatus(deviceSerialNumber, status);
                }

                return status.Status;
            }
            catch (Exception ex)
            {
                Logger.Info(ex, "Write bootloader error");
                UpdateStatus(deviceSerialNumber, new WriteBootloaderStatus(BootloaderStatus.UnknownError, 1));
                return BootloaderStatus.UnknownError;
            }
        }

        /// <summary>
        /// Estimates the time left for the running task plus all waiting tasks, treating progress
        /// as a fraction of one task. Example: a gain of 0.05 over 500 ms gives 500 / 0.05 = 10000
        /// ms per task. With that mean, two waiting tasks and current progress 0.4, the estimate is
        /// 10000 * (2 + 1 - 0.4) = 26000 ms.
        /// </summary>
        private void UpdateExpectedTime(float deltaProgress, float currentProgress, TimeSpan deltaTime)
        {
            // Gains under 0.01 and near-zero intervals are skipped, which avoids dividing by tiny
            // numbers and keeps the last estimate while progress stalls.
            if (deltaTime.TotalMilliseconds < 1 || deltaProgress < 0.01f)
            {
                return;
            }

            TimeSpan singleTaskTime = TimeSpan.FromMilliseconds(deltaTime.TotalMilliseconds / deltaProgress);
            _expectedTimeQueue.Add(singleTaskTime, true);

            double meanWriteTime = _expectedTimeQueue.Average(t => t.TotalMilliseconds);
            // The + 1 - currentProgress term counts the unfinished part of the running task, which
            // is no longer in _taskQueue.
            double expectedTime = meanWriteTime * (_taskQueue.Count() + 1 - currentProgress);
            ExpectedWriteTime = TimeSpan.FromMilliseconds(expectedTime);
        }

        private void UpdateStatus(string deviceSerialNumber, WriteBootloaderStatus status)
        {
            lock (_resultsLockObject)
            {
                // Add-or-replace: an existing serial is overwritten with its newest status.
                if (_results.ContainsKey(deviceSerialNumber))
                {
                    _results = _results.SetItem(deviceSerialNumber, status);
                }
                else
                {
                    _results = _results.Add(deviceSerialNumber, status);
                }
            }
        }

        /// <summary>
        /// Drops every waiting task; a task already running is not stopped, and its result is still
        /// recorded.
        /// </summary>
        public void Cancel()
        {
            lock (_lockObject)
            {
                // Tasks left in the old buffer are never read again, because the loop reads only
                // the _tasks field.
                BufferBlock<BootloaderTask> oldTasks = _tasks;
                _tasks = new BufferBlock<BootloaderTask>();
                _taskQueue = ImmutableQueue<BootloaderTask>.Empty;
                // Completing the old buffer ends a pending receive so the loop moves to the new one.
                oldTasks.Complete();
            }
        }

        public void ResetResult(string deviceSerialNumber)
        {
            lock (_resultsLockObject)
            {
                // Removing a serial that has no result leaves the dictionary unchanged.
                _results = _results.Remove(deviceSerialNumber);
            }
        }

        /// <summary>
        /// Completes at once if the loop has already found the buffer empty and no WriteBootloader
        /// call has reset the event since.
        /// </summary>
        public Task WaitAllTasks() => _tasksCompleteEvent.WaitAsync();

        /// <summary>
        /// Rereads the installed packages at most once a minute, but rereads on every call while
        /// the cached version is empty, such as when the package is not installed.
        /// </summary>
        public string GetBootloaderPackageVersion()
        {
            if (string.IsNullOrEmpty(_bootloaderPackageVersion))
            {
                UpdateBootloaderPackageVersion();
            }

            if (Utilities.UtcTime - _versionUpdateTime > TimeSpan.FromMinutes(1))
            {
                UpdateBootloaderPackageVersion();
            }

            return _bootloaderPackageVersion;
        }

        private void UpdateBootloaderPackageVersion()
        {
            // The first installed package whose name matches exactly is used; if none matches, the
            // version becomes empty.
            IPackageInfo package = PackageManager.GetInstalledPackages(true).FirstOrDefault(p => p.Name == BootloaderPackageName);
            _bootloaderPackageVersion = package?.Version ?? "";
            _versionUpdateTime = Utilities.UtcTime;
        }
    }
}
