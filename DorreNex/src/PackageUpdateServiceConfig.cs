/*
 * Holds the PackageUpdateService settings: two folder paths that must not be empty, an interval of
 * one second to one hour, and a chunk size of 1 to 100*1024*1024. The validation attributes state
 * these limits. ApplyCacheFolderPath places both folders under a common root.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using PelriVel;

namespace DorreNex
{
    public class PackageUpdateServiceConfig
    {
        [NonEmptyString]
        public string DelayedFolderPath { get; private set; }
        [NonEmptyString]
        public string DownloadFolderPath { get; private set; }
        
        [Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
        public TimeSpan UpdateInterval { get; private set; }

        [Range(1, 100 * 1024 * 1024)]
        public int PackageChunkSize { get; private set; }

        public PackageUpdateServiceConfig()
        {
        }
        
        public PackageUpdateServiceConfig(string delayedFolderPath, string downloadFolderPath,
            TimeSpan updateInterval, int packageChunkSize)
        {
            DelayedFolderPath = delayedFolderPath;
            DownloadFolderPath = downloadFolderPath;
            UpdateInterval = updateInterval;
            PackageChunkSize = packageChunkSize;
        }

        /// <summary>
        /// Each call prefixes the current values again. Path.Combine returns a folder unchanged if
        /// that folder is already rooted.
        /// </summary>
        public void ApplyCacheFolderPath(string path)
        {
            DownloadFolderPath = Path.Combine(path, DownloadFolderPath);
            DelayedFolderPath = Path.Combine(path, DelayedFolderPath);
        }
    }
}
