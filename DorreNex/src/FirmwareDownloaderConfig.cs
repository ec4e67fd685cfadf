/*
 * Configures the firmware downloader with a target folder, a pause between retries of one second
 * to one hour, and a retry count of 0 to 100.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelriVel;

namespace DorreNex
{
    public class FirmwareDownloaderConfig
    {
        [NonEmptyString]
        public string DownloadFolderPath { get; private set; }

        [Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
        public TimeSpan ReloadDelay { get; private set; }

        [Range(0, 100)]
        public int ReloadMaxCount { get; private set; }

        /// <summary>
        /// Replaces the folder only when the distro config names a non-empty one; call it before
        /// the downloader is built, since the downloader creates the folder in its constructor.
        /// </summary>
        public void ApplyDistroConfig(DistroConfig distroConfig)
        {
            if (!string.IsNullOrEmpty(distroConfig.Updates))
            {
                DownloadFolderPath = distroConfig.Updates;
            }
        }
    }
}
