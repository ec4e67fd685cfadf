/*
 * Stores downloaded .deb packages in a cache folder, keyed by package name, and removes files that
 * have aged out. Add deletes the cached file that Get finds for the same package name before
 * moving the new file in. Get narrows the folder by a filename pattern, then confirms the name by
 * parsing. Remove deletes what Get finds, while CleanUpOldItems and Clear sweep the whole folder.
 * The constructor creates the folder.
 */
using PelriVel;
using PelriVel.Downloader;
using Downloader;
using System;
using System.IO;
using System.IO.Abstractions;
using static PelriVel.Utilities;

namespace PlatformService
{
    /// <summary>
    /// Responsible for old packages cleanup and operations with current package
    /// </summary>
    public class PackageCache : IPackageCache, ICache
    {
        public string CacheFolder { get; }

        /// <summary>
        /// Newer items do not expire
        /// </summary>
        public TimeSpan CleanTimeout { get; }

        public IFileSystem FileSystem { get; }
        

        public PackageCache(IFileSystem fileSystem, CacheConfig config)
        {
            FileSystem = fileSystem;
            CacheFolder = config.CachePath;
            CleanTimeout = config.CleanTimeout;

            CreateDirectory(fileSystem, CacheFolder);
        }

        /// <summary>
        /// Adds package to the cache folder
        /// </summary>        
        public void Add(string path)
        {
            string filename = FileSystem.Path.GetFileName(path);
            var info = PackageInfo.ParseFilename(filename);
            string destPath = FileSystem.Path.Combine(CacheFolder, filename);

            // Only the name is compared, so a cached copy of another version is replaced; for
            // example, adding version 2.0 of a package deletes its cached 1.0.
            var cachedInfo = Get(info.Name);
            if (cachedInfo != null)
            {
                Remove(info.Name);
            }

            Utilities.SafeMove(FileSystem, path, destPath);
        }

        public void Clear()
        {
            var files = FileSystem.Directory.EnumerateFiles(CacheFolder);
            foreach (var file in files)
            {
                Utilities.SafeDelete(FileSystem, file);
            }
        }

        /// <summary>
        /// Deletes all packages older than CleanTimeout
        /// </summary>
        public void CleanUpOldItems()
        {
            var utcNow = UtcTime;
            var files = FileSystem.Directory.EnumerateFiles(CacheFolder);
            foreach (var file in files)
            {
                var creationTime = FileSystem.File.GetCreationTime(file);
                // A file is deleted if its creation time is in the future or it is older than
                // CleanTimeout; for example, with a 7-day timeout a file created 8 days ago is
                // deleted and one created 2 days ago stays.
                if (creationTime > UtcTime || utcNow - (DateTimeOffset)creationTime > CleanTimeout)
                {
                    Utilities.SafeDelete(FileSystem, file);
                }
            }
        }

        public PackageCacheItem Get(string packageName)
        {
            var option = SearchOption.TopDirectoryOnly;
            // The wildcard also matches longer names that contain packageName, so each hit is
            // parsed and compared exactly. For example, searching for "core" also lists
            // "libcore_1.0.deb", which is skipped.
            var names = FileSystem.Directory.GetFiles(CacheFolder, "*" + packageName + "_*.deb", option);
            if (names.Length == 0)
            {
                return null;
            }

            foreach (var name in names)
            {
                var info = PackageInfo.ParseFilename(FileSystem.Path.GetFileName(name));
                if (info.Name == packageName)
                {
                    // The first exact match wins, so if several versions are present, directory
                    // order decides which one is returned.
                    return new PackageCacheItem(info, name);
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes the package with specified name
        /// </summary>
        public void Remove(string packageName)
        {
            var cachedInfo = Get(packageName);
            if (cachedInfo != null)
            {
                Utilities.SafeDelete(FileSystem, cachedInfo.Path);
            }
        }

    }
}
