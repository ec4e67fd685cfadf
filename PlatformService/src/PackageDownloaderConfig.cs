using System;

namespace PlatformService
{
    /// <summary>
    /// Values are set once in the constructor.
    /// </summary>
    public class PackageDownloaderConfig
    {
        /// <summary>
        /// Folder where all packages are downloaded
        /// </summary>
        public string DownloadFolder { get; private set; }

        /// <summary>
        /// Interval for updateId refreshing to ensure that there're no new updates
        /// </summary>
        public TimeSpan UpdateCheckInterval { get; private set; }


        public PackageDownloaderConfig(string downloadFolder, TimeSpan updateCheckInterval)
        {
            DownloadFolder = downloadFolder;
            UpdateCheckInterval = updateCheckInterval;
        }
    }
}
