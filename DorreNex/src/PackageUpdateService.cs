/*
 * Downloads and installs package updates from the platform, and tracks progress through
 * CurrentUpdateId and LastUpdateId in the local config. At initialization, packages left in the
 * delayed folder are installed and then handed to the cache. Each iteration works only while
 * online. It selects one update task and skips it if its id equals LastUpdateId. Otherwise it
 * saves the id as CurrentUpdateId and asks the installer which packages need installing. It then
 * resolves their sizes and chunk counts concurrently, frees media space for them and downloads
 * them into the download folder. The files are installed at once, or moved to the delayed folder
 * when any package is delayed. Whatever remains in the download folder then goes to the cache.
 * Each install copies CurrentUpdateId into LastUpdateId, which stops the same update from being
 * processed again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Platform;
using PelriVel.Services;
using PelriVel.Wifi;

namespace DorreNex
{
    public partial class PackageUpdateService : Service, IUpdateStatusProvider
    {
        /// <summary>
        /// Used to derive a chunk count from a package size supplied by the update. It comes from
        /// config, where it is limited to 1..100*1024*1024.
        /// </summary>
        private readonly int _packageChunkSize;

        public IPackageCache Cache { get; }
        public ILogManager LogManager { get; }
        public IPlatformService PlatformService { get; }
        public IPackageInstaller PackageInstaller { get; }
        public IPackageDownloader PackageDownloader { get; }
        public ILocalConfigProvider LocalConfigProvider { get; }
        public IConnectionStateService ConnectionStateService { get; }
        public IPackageUpdatesProvider PackageUpdatesProvider { get; }
        public IMediaLibrarySpaceCleaner MediaLibrarySpaceCleaner { get; }
        public string DelayedFolderPath { get; }
        public string DownloadFolderPath { get; }

        public UpdateStatus UpdateStatus
        {
            get
            {
                // Installation is checked first, so while installing and downloading at once the
                // status is Updating.
                if (PackageInstaller.IsInstallationRunning)
                {
                    return UpdateStatus.Updating;
                }
                
                if (PackageDownloader.IsDownloadingPackages)
                {
                    return UpdateStatus.Downloading;
                }

                return UpdateStatus.NoUpdate;
            }
        }

        public PackageUpdateService(
            IPlatformService platformService,
            IMediaLibrarySpaceCleaner mediaLibrarySpaceCleaner,
            ILogManager logManager,
            IConnectionStateService connectionStateService,
            IPackageInstaller packageInstaller,
            ILocalConfigProvider localConfigProvider,
            IPackageDownloader packageDownloader,
            IPackageCache cache,
            IPackageUpdatesProvider packageUpdatesProvider,
            PackageUpdateServiceConfig config)
            : base("PackageUpdateService", config.UpdateInterval)
        {
            Cache = cache;
            LogManager = logManager;
            PlatformService = platformService;
            PackageInstaller = packageInstaller;
            PackageDownloader = packageDownloader;
            LocalConfigProvider = localConfigProvider;
            PackageUpdatesProvider = packageUpdatesProvider;
            ConnectionStateService = connectionStateService;
            MediaLibrarySpaceCleaner = mediaLibrarySpaceCleaner;
            DelayedFolderPath = config.DelayedFolderPath;
            DownloadFolderPath = config.DownloadFolderPath;
            _packageChunkSize = config.PackageChunkSize;

            // Both folders are created up front, because Directory.EnumerateFiles, used on them by
            // the install, cache and delayed-move steps, throws for a missing directory.
            Utilities.CreateDirectory(DelayedFolderPath);
            Utilities.CreateDirectory(DownloadFolderPath);
        }

        protected override async Task OnInitialize()
        {
            // Packages delayed by an earlier run are installed at startup, then handed to the
            // cache whatever the install result.
            await InstallFromFolder(DelayedFolderPath).ConfigureAwait(false);
            MoveToCache(DelayedFolderPath);
        }

        private async Task<PackageInstallResult> InstallFromFolder(string path)
        {
            // Every file in the folder, with no filter, goes to the installer as a single batch.
            var packagePaths = Directory.EnumerateFiles(path).ToList();
            if (packagePaths.Count > 0)
            {
                Logger.Info("Install packages from " + path);
                var result = await PackageInstaller.Install(packagePaths).ConfigureAwait(false);
                // This runs after any install result, not only Ok. For a delayed update it happens
                // only at the next initialization.
                LocalConfigProvider.Config.LastUpdateId = LocalConfigProvider.Config.CurrentUpdateId;
                LocalConfigProvider.Save();
                Logger.Info($"Install result: {result}");
                return result;
            }

            // An empty folder yields Ok and leaves the config untouched.
            return PackageInstallResult.Ok;
        }

        protected override Task RunMethod() => RunIteration();

        public async Task RunIteration()
        {
            if (ConnectionStateService.CachedConnectionState != NetworkConnectionState.Ok)
            {
                return;
            }

            var updateResponse = await PackageUpdatesProvider.GetPackageUpdates().ConfigureAwait(false);
            if (updateResponse.IsError)
            {
                Logger.Info($"Package update error status: {updateResponse.Status}");
                return;
            }

            // One update task is chosen from the response. It may be null, which the next check
            // handles.
            var update = global::PlatformService.Utils.SelectUpdateTask(updateResponse.Value);

            var packages = update?.Packages;
            if (update == null || packages == null || packages.Count == 0)
            {
                Logger.Debug("No packages to download");
                return;
            }

            // Example: LastUpdateId 42 and update 42 gives a skip. The packages are still
            // re-analyzed so that their install log entries are added.
            if (update.UpdateId == LocalConfigProvider.Config.LastUpdateId)
            {
                Logger.Debug("Skip update that is already installed");
                LogPackagesOnRedownloadSameUpdate(packages);
                return;
            }

            // Saved before downloading, so the install below, or a later startup install from the
            // delayed folder, records this id as installed.
            LocalConfigProvider.Config.CurrentUpdateId = update.UpdateId;
            LocalConfigProvider.Save();

            var updateReport = PackageInstaller.AnalyzePackagesToUpdate(packages);

            // Lookups run concurrently. If any platform lookup throws after its retries, the
            // exception leaves RunIteration here, after CurrentUpdateId has already been saved.
            var packagesToInstall = await GetPackageInfos(updateReport.PackagesToInstall).ConfigureAwait(false);

            // A single delayed package makes the whole batch delayed.
            var delayedUpdate = packagesToInstall.Any(p => p.IsDelayed);

            if (packagesToInstall.Any(p => p == null))
            {
                Logger.Info("Package update service error: can't get some packages information");
                return;
            }

            // Media library cleanup is attempted before any download starts; on failure the
            // iteration ends after a core log entry.
            var isEnoughSpace = await IsEnoughFreeSpace(packagesToInstall).ConfigureAwait(false);
            if (!isEnoughSpace)
            {
                Logger.Error("Not enough free space to download packages");
                var log = Utilities.GetCoreLogMessage(CoreCmdCode.UpdateFreeSpaceError, "");
                LogManager.Add(log);
                return;
            }

            // Packages that the installer reports as needing only a log entry get an "AI" install
            // log before the download.
            if (updateReport.PackagesToLog.Count > 0)
            {
                Logger.Debug($"Manually log AI for {updateReport.PackagesToLog.Count} packages");
                LogManager.Add(Utilities.GetPackageInstallLog(updateReport.PackagesToLog, "AI"));
            }

            var downloadResult = await PackageDownloader.Download(update.UpdateId, packagesToInstall).ConfigureAwait(false);

            // On a failed download nothing is installed or delayed; the files still in the
            // download folder go to the cache below.
            if (downloadResult.IsOk)
            {
                if (delayedUpdate)
                {
                    MoveToDelayedFolder();
                }
                else
                {
                    await InstallFromFolder(DownloadFolderPath).ConfigureAwait(false);
                }
            }

            // Reached on every path after the download: after installing, after the delayed move
            // that empties the folder, and after a failed download.
            MoveToCache(DownloadFolderPath);
        }

        private void MoveToCache(string folderPath)
        {
            foreach (var source in Directory.EnumerateFiles(folderPath))
            {
                Cache.Add(source);
            }
        }

        private void MoveToDelayedFolder()
        {
            var files = Directory.EnumerateFiles(DownloadFolderPath);
            foreach (var source in files)
            {
                // The file keeps its name in the delayed folder, where OnInitialize picks it up at
                // the next startup.
                var destination = Path.Combine(DelayedFolderPath, Path.GetFileName(source));
                Utilities.SafeMove(source, destination);
            }
        }

        private void LogPackagesOnRedownloadSameUpdate(IReadOnlyList<UpdatePackageInfo> packages)
        {
            // Only name and version are passed on, so the installer can report which packages of
            // the skipped update still need an install log.
            var list = packages.Select(p => new DefaultPackageInfo(p.Name, p.Version));
            var report = PackageInstaller.AnalyzePackagesToUpdate(list);
            if (report.PackagesToLog.Count > 0)
            {
                LogManager.Add(Utilities.GetPackageInstallLog(report.PackagesToLog, "AI"));
            }
        }

        private async Task<UpdateServicePackageInfo> GetPackageInfo(UpdatePackageInfo updateInfo)
        {
            // A zero size is treated as missing, and the chunk count, size and flags are taken
            // from the platform instead.
            if (updateInfo.Size == 0)
            {
                var packageInfo = await GetPackageInfoFromPlatform(updateInfo).ConfigureAwait(false);
                return new UpdateServicePackageInfo(
                    packageInfo.Id, 
                    packageInfo.Name,
                    packageInfo.Version,
                    packageInfo.ChunkCount,
                    packageInfo.Size,
                    packageInfo.IsForced,
                    packageInfo.IsDelayed);
            }
            
            // Ceiling division. Example: size 2,500,000 with chunk 1,048,576 gives 3,548,575 /
            // 1,048,576 = 3; an exact 2,097,152 gives 2.
            var chunkCount = (updateInfo.Size + _packageChunkSize - 1) / _packageChunkSize;
            return new UpdateServicePackageInfo(
                updateInfo.PackageId,
                updateInfo.Name,
                updateInfo.Version,
                chunkCount,
                updateInfo.Size,
                updateInfo.IsForced,
                updateInfo.IsDelayed);
        }

        private async Task<PackageInfo> GetPackageInfoFromPlatform(UpdatePackageInfo updateInfo)
        {
            var errorMessage = "";
            // Up to three attempts with no delay. A non-Ok response also retries, and errorMessage
            // keeps only the last exception's text, empty if none threw.
            var tries = 3;
            for (var i = 0; i < tries; i++)
            {
                try
                {
                    var info = await PlatformService.GetPackageInfo(updateInfo.PackageId).ConfigureAwait(false);
                    if (info.IsOk)
                    {
                        return info.Value;
                    }
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                }
            }

            errorMessage = "Can't get package info: " + errorMessage;
            Logger.Info(errorMessage);
            // Throwing here faults the Task.WhenAll in GetPackageInfos.
            throw new Exception(errorMessage);
        }

        /// <summary>
        /// Media is cleaned up as far as needed to make room for all packages; false when it
        /// can't be.
        /// </summary>
        private Task<bool> IsEnoughFreeSpace(IReadOnlyCollection<UpdateServicePackageInfo> packages)
        {
            // The byte sizes are summed and integer-divided by 1024, so 1,500 + 1,500 + 1,000 =
            // 4,000 becomes 3. The first CleanUp argument is null.
            var totalSizeKb = packages.Sum(p => p.Size) / 1024;
            return MediaLibrarySpaceCleaner.CleanUp(null, totalSizeKb);
        }

        private Task<UpdateServicePackageInfo[]> GetPackageInfos(IReadOnlyCollection<UpdatePackageInfo> updates)
        {
            // All lookups start at once, and the result array keeps the input order.
            return Task.WhenAll(updates.Select(GetPackageInfo));
        }
    }
}
