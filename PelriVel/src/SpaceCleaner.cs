/*
 * A base for cleaners that keep at least MinAvailableSpaceKb, plus an optional extra, free under
 * DestinationPath by deleting the oldest files first. Subclasses supply GetSpaceInfo.
 * IsCleanUpPossible finds the shortest oldest-first run of non-blacklisted files whose sizes cover
 * the shortfall. When deletion turns out to be needed or impossible, it clears the cache and
 * computes once more. CleanUp acts on that result and deletes the chosen files only when they
 * suffice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Linq;

namespace PelriVel
{
    public abstract class SpaceCleaner : ISpaceCleaner
    {
        /// <summary>
        ///     Возвращает сведения о месте на диске в КБ, доступных для данного очистителя
        /// </summary>
        public abstract SpaceInfo GetSpaceInfo();

        /// <summary>
        ///     Путь к папке, за которой следит данный очиститель
        /// </summary>
        public string DestinationPath { get; }

        /// <summary>
        ///     Количество файлов очиститель старается всегда оставлять доступными в КБ
        /// </summary>
        public int MinAvailableSpaceKb { get; }

        public IFileSystem FileSystem { get; }

        public ICache Cache { get; }

        protected SpaceCleaner(IFileSystem fileSystem, ICache cache, SpaceCleanerConfig config)
        {
            // config is required. The file system and cache are stored as given, and Cache may be
            // null because the retry calls it null-conditionally.
            if (config == null)
                throw new ArgumentNullException(nameof(config));
            FileSystem = fileSystem;
            Cache = cache;
            DestinationPath = config.MediaPath;
            MinAvailableSpaceKb = config.MinAvailableDiskFreeSpaceKb;
            // Ensures DestinationPath exists so that later enumeration does not fail on a missing
            // directory.
            Utilities.CreateDirectory(FileSystem, DestinationPath);
        }

        protected List<IFileInfo> GetFiles(IReadOnlyCollection<string> fileBlacklist)
        {
            var files = FileSystem.Directory
                .EnumerateFiles(DestinationPath, "*", SearchOption.AllDirectories)
                .Where(f => !fileBlacklist.Any(f.EndsWith))
                .Select(f => FileSystem.FileInfo.FromFileName(f))
                .ToList();
            // Sorted by oldest creation time first, so the oldest files are chosen for deletion
            // first.
            files.Sort((f1, f2) => f1.CreationTime.CompareTo(f2.CreationTime));
            return files;
        }

        public CleanupPossibilityResult IsCleanUpPossible(IReadOnlyCollection<string> fileBlacklist, int extraSpaceKb)
        {
            var firstInvocationResult = IsCleanUpPossibleInner(fileBlacklist, extraSpaceKb);
            // Returns early only when no deletion is needed. Otherwise the computation is repeated
            // after clearing the cache, and that second result is returned whatever it is.
            if (firstInvocationResult.IsCleanUpPossible && firstInvocationResult.FilesToDelete.Count == 0)
                return firstInvocationResult;
            /*
             * Иногда условие "длина файла >= исправления(media_size) - MIN_SPACE" не срабатывает,
             * приходится вычищать каждый файл по отдельности, это гораздо медленнее.
             * Просто очищаем кэш, говорим об исправлении в медиасе, заново рассчитываем.
             */
            Cache?.Clear();
            return IsCleanUpPossibleInner(fileBlacklist, extraSpaceKb);
        }

        public bool IsEnoughFreeSpace(int extraSpaceKb)
        {
            // extraSpaceKb must be non-negative. It is added to MinAvailableSpaceKb to form the
            // reserve.
            Trace.Assert(extraSpaceKb >= 0);
            var freeSpaceKb = GetSpaceInfo().Free;
            var reservedSpaceKb = MinAvailableSpaceKb + extraSpaceKb;
            return freeSpaceKb >= reservedSpaceKb;
        }

        private CleanupPossibilityResult IsCleanUpPossibleInner(
            IReadOnlyCollection<string> fileBlacklist,
            int extraSpaceKb)
        {
            Trace.Assert(extraSpaceKb >= 0);
            var freeKb = GetSpaceInfo().Free;
            var mustBeFreeKb = MinAvailableSpaceKb + extraSpaceKb;
            if (freeKb >= mustBeFreeKb)
                return new CleanupPossibilityResult(true, new List<IFileInfo>());

            // Example: MinAvailableSpaceKb 1000, extra 500 and free 1200 give toFreeKb 300. With
            // files of 200, 50 and 400 KB, the running total reaches 650 at the third file, so all
            // three files are chosen and cleanup is possible.
            var toFreeKb = mustBeFreeKb - freeKb;
            var files = GetFiles(fileBlacklist);

            long acceptedFilesSizeKb = 0;
            var acceptedFileCount = 0;
            var hasEnoughFilesToDelete = false;
            foreach (var file in files)
            {
                // Sizes are truncated to whole KB per file. A file under 1024 bytes adds nothing
                // to the total but is still included in the prefix.
                acceptedFilesSizeKb += file.Length / 1024;
                ++acceptedFileCount;
                if (acceptedFilesSizeKb >= toFreeKb)
                {
                    hasEnoughFilesToDelete = true;
                    break;
                }
            }

            // When the total never reaches toFreeKb, every candidate file is returned with the
            // flag set to false.
            var filesToDelete = files.Take(acceptedFileCount).ToList();
            return new CleanupPossibilityResult(hasEnoughFilesToDelete, filesToDelete);
        }

        public bool CleanUp(IReadOnlyCollection<string> fileBlacklist, int extraSpaceKb = 0)
        {
            var cleanupResult = IsCleanUpPossible(fileBlacklist, extraSpaceKb);
            var filesToDelete = cleanupResult.FilesToDelete;
            var deletedEnough = cleanupResult.IsCleanUpPossible;
            // Bytes are summed first and divided once, unlike the per-file truncation used when
            // choosing the files.
            var cleanedKb = filesToDelete.Sum(f => f.Length) / 1024;
            // If the chosen files cannot free enough space, nothing is deleted and false is
            // returned.
            if (!deletedEnough)
            {
                Logger.Info("Can't delete media to have enough free space");
                return false;
            }

            foreach (var fileToDelete in filesToDelete)
                Utilities.SafeDelete(FileSystem, fileToDelete.FullName);

            if (cleanedKb > 0)
            {
                // cleanedKb / 1024 logs whole MB, so 3000 KB is logged as 2 Mb.
                Logger.Debug($"Cleaner: cleaned {filesToDelete.Count} files, {cleanedKb / 1024} Mb. " +
                               $"Deleted enough: {deletedEnough}");
            }

            return deletedEnough;
        }
    }
}
