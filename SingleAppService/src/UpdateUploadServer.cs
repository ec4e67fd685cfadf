/*
 * Serves app-update uploads. `OnStartDownloadRequest` checks the token, then runs `DownloadUpdate`
 * on a background task. That task works out which packages to install, reuses files that are
 * already downloaded or cached, asks the media cleaner for space, downloads the remaining packages
 * one by one with combined progress, installs them, and briefly waits for the install log that
 * arrives as a core event. Each path through `DownloadUpdate` ends with one finish report on the
 * connection. Afterwards, every file left in the download folder is added to the package cache. A
 * cancel request cancels the current download task and sets a flag that stops any later packages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Downloader;
using PelriVel.SingleApp;

namespace SingleAppService
{
    public sealed class UpdateUploadServer : DataUploadServer
    {
        /// <summary>
        /// Serialises the find-or-create step for download tasks. `_currentDownloadTask` is also
        /// read by the cancel handler and by the progress callback.
        /// </summary>
        private readonly object _addDownloadLock = new object();
        private IDownloadTask _currentDownloadTask;
        /// <summary>
        /// Cleared on each accepted start request and checked before each package download.
        /// </summary>
        private bool _canceled;

        public string DownloadFolderPath { get; }
        public IPackageCache Cache { get; }
        public ICoreService CoreService { get; }
        public ILogManager LogManager { get; }
        public IPackageInstaller PackageInstaller { get; }
        public IInstallTimeCalculator InstallTimeCalculator { get; }
        public IMediaLibrarySpaceCleaner MediaLibrarySpaceCleaner { get; }

        public UpdateUploadServer(ICoreService coreService, IMediaLibrarySpaceCleaner mediaLibrarySpaceCleaner,
            ITokenHandler tokenProvider, IDownloadManager downloadManager, IDownloader downloader,
            IPackageInstaller packageInstaller, IInstallTimeCalculator installTimeCalculator, ILogManager logManager,
            IPackageCache cache,
            X509Certificate certificate, DataUploadServerConfig config, string downloadFolderPath, int port) :
            base(config, tokenProvider, downloadManager, downloader, certificate, port)
        {
            Utilities.CreateDirectory(downloadFolderPath);
            Cache = cache;
            LogManager = logManager;
            CoreService = coreService;
            PackageInstaller = packageInstaller;
            DownloadFolderPath = downloadFolderPath;
            InstallTimeCalculator = installTimeCalculator;
            MediaLibrarySpaceCleaner = mediaLibrarySpaceCleaner;
        }

        protected override void OnStartDownloadRequest(object sender, string json)
        {
            var connection = (IDataUploadConnection)sender;

            try
            {
                var request = Utilities.DeserializeJson<StartUploadUpdateMessage>(json);
                
                // A request with an invalid token is answered with an error and starts no
                // background work.
                if (!TokenHandler.IsValid(request.Token))
                {
                    Logger.Debug("Media upload canceled: invalid token");
                    connection.ReportFinish(DataUploadResult.Error, "", "Invalid token");
                    return;
                }

                _canceled = false;
                // Fire-and-forget: the handler returns at once. `DownloadUpdate` reports its own
                // errors, so the catch below covers only deserialization and token checking.
                Task.Run(() => DownloadUpdate(connection, request));
            }
            catch (Exception ex)
            {
                connection.ReportFinish(DataUploadResult.Error, "", ex.Message);
            }
        }

        protected override void OnUploadCanceled(object sender, EventArgs e)
        {
            DownloadManager.Cancel(_currentDownloadTask);
            _canceled = true;
        }

        private static float[] GetPackageFactors(IReadOnlyList<AppPackage> packages)
        {
            // Each package's share of total progress is its size over the total size. For example,
            // sizes 300 and 100 give factors 0.75 and 0.25.
            var totalSize = packages.Sum(p => p.Size);
            var packageFactors = packages.Select(p => p.Size / (float)totalSize).ToArray();

            return packageFactors;
        }

        private bool IsPackageDownloaded(AppPackage package)
        {
            var path = GetDownloadPath(package);
            var fileInfo = new FileInfo(path);
            // `Exists` is evaluated first, so `Length` is read only for an existing file. A
            // zero-length file counts as not downloaded.
            return File.Exists(path) && fileInfo.Length > 0;
        }

        private async Task DownloadUpdate(IDataUploadConnection connection, StartUploadUpdateMessage request)
        {
            var installationResult = PackageInstallResult.Ok;
            var log = "";
            var successfulInstallLogTask = new TaskCompletionSource<string>();
            var failInstallLogTask = new TaskCompletionSource<string>();

            // The install log arrives asynchronously as a core log message rather than from the
            // installer call; TrySetResult keeps a repeated command from throwing.
            EventHandler<CoreEventArgs> onCoreEvent = (sender, e) =>
            {
                if (e.EventType != CoreEventType.Log) return;

                var message = e.Message;
                if (message.Code == CoreCmdCode.PackageVersion)
                {
                    successfulInstallLogTask.TrySetResult(message.Value);
                }
                else if (message.Code == CoreCmdCode.FailLog)
                {
                    failInstallLogTask.TrySetResult(message.Value);
                }
            };
            
            try
            {
                // Subscribes before anything is installed, so a log raised during `Install` is not
                // missed. The `finally` block unsubscribes.
                CoreService.CoreEvent += onCoreEvent;

                var report = PackageInstaller.AnalyzePackagesToUpdate(request.Packages);
                var packagesToDownload = GetPackagesToDownload(report.PackagesToInstall);
                
                // The summed size of only the packages that still need downloading, divided by
                // 1024, is what is checked against the cleaner.
                var totalSizeKb = packagesToDownload.Sum(p => p.Size) / 1024;
                var cleanupPossibility = await MediaLibrarySpaceCleaner
                    .IsCleanUpPossible(null, totalSizeKb, MediaLibraryCleanOption.OnlyCmsMedia).ConfigureAwait(false);
                
                // Cleanup runs whenever it is needed, even if the possibility check then reports
                // that it cannot free enough space.
                if (cleanupPossibility.IsCleanUpNeeded)
                {
                    await MediaLibrarySpaceCleaner
                        .CleanUp(null, totalSizeKb, MediaLibraryCleanOption.OnlyCmsMedia).ConfigureAwait(false);
                }

                if (!cleanupPossibility.IsCleanUpPossible)
                {
                    var finishUploadMessage = new FinishUpdateMessage(DataUploadResult.NotEnoughSpace, 
                        PackageInstallResult.UnknownError, "", "Not enough free space");

                    Logger.Info("Not enough space to download package update from app");
                    connection.ReportFinish(finishUploadMessage);
                    return;
                }

                if (report.PackagesToLog.Count > 0)
                {
                    // Packages with invalid AI were skipped and not installed by package installer, but we need to collect logs to upload to CRM server
                    Logger.Debug($"Manually log AI for {report.PackagesToLog.Count} packages");
                    LogManager.Add(report.PackagesToLog.GetPackageInstallLog("AI"));
                }

                Logger.Debug($"App upload {request.Packages.Count} packages request, " +
                             $"need to download {report.PackagesToInstall.Count} packages");

                // On failure, `DownloadPackages` has already sent the finish report, so this just
                // returns. The `finally` block still moves files to the cache.
                var downloadResult = await DownloadPackages(connection, packagesToDownload).ConfigureAwait(false);
                if (downloadResult != DataUploadResult.Ok)
                {
                    return;
                }

                (installationResult, log) = await InstallPackages(connection, report.PackagesToInstall, 
                    successfulInstallLogTask.Task, failInstallLogTask.Task).ConfigureAwait(false);

                Logger.Info($"App packages update result: {installationResult}");

                var successfulUploadMessage = new FinishUpdateMessage(DataUploadResult.Ok,
                    installationResult, log, "");

                // Archives the current log chunk before reporting success. The success report
                // carries the install result and its log.
                LogManager.ArchiveCurrentLogChunk();
                connection.ReportFinish(successfulUploadMessage);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Download update through tcp channel error");
                // Any exception ends the request with an `Error` upload result, `UnknownError` as
                // the install result, and the exception message.
                installationResult = PackageInstallResult.UnknownError;

                var errorUploadMessage = new FinishUpdateMessage(DataUploadResult.Error, 
                    installationResult, "", ex.Message);
                connection.ReportFinish(errorUploadMessage);
            }
            finally
            {
                CoreService.CoreEvent -= onCoreEvent;
                // Runs on every outcome. Whatever files remain in the download folder go into the
                // cache, where `IsPackageInCache` can find them again for a later request.
                MoveToCache(DownloadFolderPath);
            }
        }

        private List<AppPackage> GetPackagesToDownload(IReadOnlyList<AppPackage> packagesToInstall)
        {
            var packagesToDownload = packagesToInstall.Where(p => !IsPackageDownloaded(p)).ToList();
            var resultPackagesToDownload = new List<AppPackage>();
            foreach (var package in packagesToDownload)
            {
                // A cached copy of the same version is moved back into the download folder instead
                // of being downloaded. It is still installed, because it remains in
                // `PackagesToInstall`.
                if (IsPackageInCache(package, out var cachedPackage))
                {
                    var downloadPath = GetDownloadPath(package);
                    Utilities.SafeMove(cachedPackage.Path, downloadPath);
                    Logger.Info($"{package.Name} download skipped because it's in cache");
                }
                else
                {
                    resultPackagesToDownload.Add(package);
                }
            }

            return resultPackagesToDownload;
        }

        private bool IsPackageInCache(IPackageInfo package, out PackageCacheItem cachedPackage)
        {
            cachedPackage = Cache.Get(package.Name);
            // A cache hit needs both a matching name and an exactly equal version.
            return cachedPackage != null && cachedPackage.Info.Version == package.Version;
        }

        private void MoveToCache(string folderPath)
        {
            foreach (var path in Directory.EnumerateFiles(folderPath))
            {
                Cache.Add(path);
            }
        }

        private async Task<DataUploadResult> DownloadPackages(IDataUploadConnection connection, 
            IReadOnlyList<AppPackage> packages)
        {
            var factors = GetPackageFactors(packages);
            var currentProgress = 0f;
            for (var i = 0; i < packages.Count; i++)
            {
                var package = packages[i];
                
                Logger.Info($"App request ({i + 1}/{packages.Count}): upload {package.Name} package");
                // Each package starts at the sum of the earlier packages' factors. With factors
                // 0.75 and 0.25, the second package starts at 0.75.
                var result = await DownloadPackage(connection, package, currentProgress, factors[i]).ConfigureAwait(false);
                // The first failed package stops the loop. Later packages are never attempted, and
                // the finish report is sent from here.
                if (result.Result != ResponseResult.Ok)
                {
                    Logger.Info($"App download update error: {result.Result}, message: {result.Message}");
                    var dataUploadResult = GetDataUploadResult(result.Result);
                    var errorMessage = new FinishUpdateMessage(dataUploadResult, PackageInstallResult.UnknownError, 
                        "", result.Message);
                    
                    connection.ReportFinish(errorMessage);
                    return dataUploadResult;
                }

                currentProgress += factors[i];
            }

            return DataUploadResult.Ok;
        }

        private async Task<(PackageInstallResult PackageInstallResult, string Log)> InstallPackages(
            IDataUploadConnection connection, IReadOnlyList<AppPackage> packages,
            Task<string> successfulInstallLogTask, Task<string> failInstallLogTask)
        {
            Logger.Debug($"Installing {packages.Count} packages");

            // With nothing to install, no `StartInstallUpdate` message is sent and the result is
            // `Ok` with an empty log.
            if (packages.Count == 0)
            {
                return (PackageInstallResult.Ok, "");
            }

            var packageNames = packages.Select(p => p.Name);
            var expectedInstallTime = InstallTimeCalculator.GetExpectedInstallTime(packageNames);
            var header = new StartInstallUpdateMessage(expectedInstallTime);
            connection.SendMessage(DataUploadCmdCode.StartInstallUpdate, header);

            var packagePaths = packages.Select(GetDownloadPath);
            var installationResult = await PackageInstaller.Install(packagePaths).ConfigureAwait(false);

            // Waits up to 4 seconds after install for either log. If one has already arrived,
            // `WhenAny` completes at once.
            await Task.WhenAny(failInstallLogTask, successfulInstallLogTask, Task.Delay(TimeSpan.FromSeconds(4)))
                .ConfigureAwait(false);

            string log;

            // If both logs have arrived, the success log takes precedence.
            if (successfulInstallLogTask.IsCompleted)
            {
                log = successfulInstallLogTask.Result;
            }
            else if (failInstallLogTask.IsCompleted)
            {
                log = failInstallLogTask.Result;
            }
            else
            {
                log = "";
                // If no log arrives within 4 seconds, the installer's result is still returned,
                // with an empty log.
                Logger.Warn("Warning: didn't get app installation log!");
            }

            return (installationResult, log);
        }

        /// <summary>
        /// The task ID combines name and version, so a request for a package version that is
        /// already downloading finds the running task.
        /// </summary>
        private static string DownloadTaskId(AppPackage package) => $"app_{package.Name}_{package.Version}";
        private static string GetPackageFilename(AppPackage package) =>
            PackageInfo.GetFilename(package.Name, package.Version);

        private string GetDownloadPath(AppPackage package) => Path.Combine(DownloadFolderPath,
            GetPackageFilename(package));

        private Task<DownloadResult> DownloadPackage(IDataUploadConnection connection, AppPackage package,
            float startProgress, float progressFactor)
        {
            // Once canceled, the remaining packages return a `Canceled` result without touching
            // the download manager.
            if (_canceled)
            {
                var canceledResult = new DownloadResult(ResponseResult.Canceled, "canceled", 0, 0);
                return Task.FromResult(canceledResult);
            }

            // Progress reads `_currentDownloadTask` whenever it is called. For example, progress
            // 0.5 with factor 0.25 and start 0.75 gives 0.875 overall.
            var strategy = AppDownloadUpdateStrategy.Factory(connection, package,
                () => _currentDownloadTask.Progress * progressFactor + startProgress);

            IDownloadTask downloadTask;
            lock (_addDownloadLock)
            {
                // If the same package version is already loading, this reattaches to that task.
                // The new strategy is then not used.
                if (DownloadManager.IsLoading(DownloadTaskId(package)))
                {
                    downloadTask = _currentDownloadTask = DownloadManager.FindTask(DownloadTaskId(package));
                }
                else
                {
                    var chunkSize = GetChunkSize(package.Size);
                    var filePath = GetDownloadPath(package);
                    var config = new DownloadTaskConfig(DownloadTaskId(package), Downloader, strategy,
                        null, chunkSize, Priority.Normal, true);
                    // Downloads to the same path that `IsPackageDownloaded`, `InstallPackages` and
                    // `MoveToCache` use.
                    downloadTask = _currentDownloadTask = DownloadManager.Download(config, filePath);
                }
            }

            return downloadTask.ResultTask;
        }
        
        /// <summary>
        /// There is no periodic work: everything is driven by the upload connection's events.
        /// </summary>
        protected override Task RunMethod() => Task.CompletedTask;

        protected override void Dispose(bool disposing)
        {
            // Only the last download task is disposed here, before the base class disposes.
            _currentDownloadTask?.Dispose();
            base.Dispose(disposing);
        }
    }
}
