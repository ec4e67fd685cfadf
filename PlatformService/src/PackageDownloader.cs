/*
 * Puts each package of an update into the download folder. It prefers a non-empty file already
 * there, then a cached copy of the same version, and only then downloads from the platform. After
 * each download, versioned packages are moved into the cache. At intervals it asks for updates
 * again and stops early with success if the update id has changed. The first failed download ends
 * the run with that download's result code, and an unexpected exception becomes an
 * UncaughtDownloadError result.
 */
using PelriVel;
using PelriVel.Downloader;
using PelriVel.Platform;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using static PelriVel.Utilities;

namespace PlatformService
{
    public class PackageDownloader : IPackageDownloader
    {
        public IPackageCache Cache { get; }

        public IPackageUpdatesProvider PackageUpdatesProvider { get; }

        public string DownloadFolder { get; }

        public TimeSpan UpdateCheckInterval { get; }

        public IPlatformService PlatformService { get; }

        /// <summary>
        /// True while Download runs; it is reset in the finally block, so it is cleared after a
        /// failure too.
        /// </summary>
        public bool IsDownloadingPackages { get; private set; }


        public PackageDownloader(IPlatformService platformService, IPackageUpdatesProvider packageUpdatesProvider, 
                                 IPackageCache cache, PackageDownloaderConfig config)
        {
            Cache = cache;
            PlatformService = platformService;
            PackageUpdatesProvider = packageUpdatesProvider;
            DownloadFolder = config.DownloadFolder;
            UpdateCheckInterval = config.UpdateCheckInterval;
            CreateDirectory(DownloadFolder);
        }

        public async Task<Result> Download<T>(string updateId, IReadOnlyList<T> packages) where T : IPlatformDownloadPackageInfo
        {
            try
            {
                IsDownloadingPackages = true;
                return await DownloadInner(updateId, packages).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                string error = "Unknown package downloading error: " + Utilities.GetMessage(ex);
                Logger.Error(error);
                // An exception escaping DownloadInner is returned as a failed Result instead of
                // being thrown.
                return Result.Fail((int)ResponseResult.UncaughtDownloadError, error);
            }
            finally
            {
                IsDownloadingPackages = false;
            }
        }

        private async Task<Result> DownloadInner<T>(string updateId, IReadOnlyList<T> packages) where T : IPlatformDownloadPackageInfo
        {
            Logger.Info($"Download started: {packages.Count} packages");
            // Starts the update-check clock, so the first check can happen only after
            // UpdateCheckInterval has passed since the run began.
            var lastUpdateCheckTime = UtcTime;
            foreach (var package in packages)
            {
                Logger.Info($"Check package {package.Name}");
                string version = package.Version;
                string packageName = package.Name;
                string path = GetPath(package);

                // A non-empty file at the target path counts as done; a zero-length file is
                // downloaded again.
                if (IsPackageDownloaded(package))
                {
                    Logger.Info($"Package {packageName} {version} already exists");
                    continue;
                }

                // A cached copy counts only if its version equals the requested one; if moving it
                // fails, the code falls through to a download.
                if (IsPackageInCache(package, out var cachedPackage))
                {
                    Logger.Info($"Package {package.Name} {package.Version} found in cache, moving it to {path}...");
                    try
                    {
                        var fileSystem = Cache.FileSystem;
                        Utilities.SafeMove(fileSystem, cachedPackage.Path, path);
                        Logger.Info($"Package {package.Name} {package.Version} successfully moved from cache");
                        continue;
                    }
                    catch (Exception ex)
                    {
                        Logger.Info($"Error while moving package from cache: {Utilities.GetMessage(ex)}");
                        // A package that can't be moved from the cache is downloaded below.
                    }
                    
                }
                else
                {
                    Logger.Debug($"Package {package.Name} {package.Version} wasn't found in cache");
                }

                Logger.Info($"Downloading package {package.Name} {package.Version}");
                // The task is disposed after its result is read, whatever the result.
                using (var task = PlatformService.DownloadPackage(package, path))
                {
                    var result = await task.ResultTask.ConfigureAwait(false);
                    if (result.Result != ResponseResult.Ok)
                    {
                        var error = $"Couldn't download package '{package.Name} {package.Version}': {result.Result}" +
                                    (!string.IsNullOrEmpty(result.Message) ? " - " + result.Message : "");

                        Logger.Warn(error);
                        // Later packages are not tried and the cache is not cleaned.
                        return Result.Fail((int)result.Result, error);
                    }
                }

                // For example, with a 10-minute interval the check runs after the first download
                // that finishes more than 10 minutes after the last check, and the clock restarts
                // only if the id is unchanged.
                var elapsedTime = UtcTime - lastUpdateCheckTime;
                if (elapsedTime > UpdateCheckInterval)
                {
                    // A change ends the run as a success and leaves the remaining packages undone;
                    // a failed updates request counts as unchanged.
                    if (await IsUpdateIdChanged(updateId).ConfigureAwait(false))
                    {
                        Logger.Info("Stop downloading new updates since updateId was changed");
                        return Result.Ok();
                    }
                    else
                    {
                        lastUpdateCheckTime = UtcTime;
                    }
                }

                // A version equal to the name marks an unversioned package, which stays in the
                // download folder and is not cached.
                if (version == packageName)
                {
                    Logger.Info($"Package {package.Name} is not versioned");
                    continue;
                }

                Logger.Info($"Moving package {package.Name} {package.Version} to cache");
                try
                {
                    // Moves the file out of the download folder into the cache; a failure is only
                    // logged and the loop goes on.
                    Cache.Add(path);
                    Logger.Info($"Package {package.Name} successfully moved to cache");
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Error while moving package {package.Name} to cache: {Utilities.GetMessage(ex)}");
                }
            }

            // Old cache entries are swept only after a pass that neither failed nor stopped early.
            Cache.CleanUpOldItems();
            return Result.Ok();
        }

        /// <summary>
        /// Checks if package is neither downloaded nor cached
        /// </summary>        
        public bool NeedToDownloadPackage(IPackageInfo package)
        {
            bool fileFound = IsPackageDownloaded(package) || IsPackageInCache(package, out PackageCacheItem _);

            return !fileFound;
        }

        private async Task<bool> IsUpdateIdChanged(string currentUpdateId)
        {
            var updateResponse = await PackageUpdatesProvider.GetPackageUpdates().ConfigureAwait(false);
            if (!updateResponse.IsOk)
            {
                return false;
            }

            // If no update is selected, the id counts as unchanged.
            var update = Utils.SelectUpdateTask(updateResponse.Value);
            if (update == null)
            {
                return false;
            }

            return update.UpdateId != currentUpdateId;
        }

        /// <summary>
        /// Checks if package exists in cache
        /// </summary>        
        public bool IsPackageInCache(IPackageInfo package, out PackageCacheItem cachedPackage)
        {
            var cachedInfo = Cache.Get(package.Name);

            if (cachedInfo != null && cachedInfo.Info.Version == package.Version)
            {
                cachedPackage = cachedInfo;
                return true;
            }

            cachedPackage = null;
            return false;
        }

        /// <summary>
        /// Checks if package exists and is downloaded
        /// </summary>        
        bool IsPackageDownloaded(IPackageInfo package)
        {
            var path = GetPath(package);
            // Checks the real disk through System.IO, while the cache works through its
            // IFileSystem.
            if (!File.Exists(path))
            {
                return false;
            }

            var info = new FileInfo(path);
            return info.Length > 0;
        }

        /// <summary>
        /// Gets package path inside DownloadFolder
        /// </summary>
        string GetPath(IPackageInfo package)
        {
            return Path.Combine(DownloadFolder, PackageInfo.GetFilename(package.Name, package.Version));
        }

    }
}
