// Stand-in for the Downloader library (not served), written from its callers:
// the settings of the downloaders, the download manager and the chunk and package caches.
using System;
using System.IO;

namespace Downloader
{
    public class DownloaderConfig
    {
        /// <summary>How many chunks of one task are fetched at once.</summary>
        public uint MaxParallelDownloads { get; set; } = 2;

        /// <summary>How many more times a failed or corrupt chunk is fetched.</summary>
        public uint MaxRedownloadCount { get; set; } = 3;
    }

    public class DownloadManagerConfig
    {
        /// <summary>Where files are written until their download is complete.</summary>
        public string TempDownloadFolderPath { get; set; }

        /// <summary>How many tasks run at once; the others wait, highest priority first.</summary>
        public int MaxParallelTasks { get; set; } = 2;
    }

    public class CacheConfig
    {
        public string CachePath { get; set; }

        /// <summary>Items older than this are removed by CleanUpOldItems.</summary>
        public TimeSpan CleanTimeout { get; set; }

        /// <summary>A relative CachePath becomes relative to the given folder.</summary>
        public void ApplyCacheFolderPath(string cacheFolderPath) => CachePath = Path.Combine(cacheFolderPath, CachePath);
    }
}
