/*
 * Writes a content stream to a file by first copying it into a temporary file and then moving that
 * file onto the target path. While copying, it asks the media library cleaner about free space
 * every few megabytes, and once more at the end if no check has run yet. If the space check fails,
 * or an optional MD5 hash does not match, the temporary file is deleted, a warning is logged and
 * the exception is rethrown. On failure the target path is left with no file, because any existing
 * file there was deleted before the copy began.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.SingleApp;

namespace SingleAppService
{
    public class StreamDownloader : IStreamDownloader
    {
        public IFileSystem FileSystem { get; }
        public string TempDownloadFolderPath { get; }
        public IFileSystemSyncHandler FileSystemSyncHandler { get; }
        public MediaLibraryCleanOption MediaLibraryCleanOption { get; }
        public IMediaLibrarySpaceCleaner MediaLibrarySpaceCleaner { get; }

        public StreamDownloader(IFileSystem fileSystem, IMediaLibrarySpaceCleaner mediaLibrarySpaceCleaner, 
            string tempDownloadFolderPath, MediaLibraryCleanOption mediaLibraryCleanOption,
            IFileSystemSyncHandler fileSystemSyncHandler)
        {
            FileSystem = fileSystem;
            TempDownloadFolderPath = tempDownloadFolderPath;
            MediaLibraryCleanOption = mediaLibraryCleanOption;
            FileSystemSyncHandler = fileSystemSyncHandler;
            MediaLibrarySpaceCleaner = mediaLibrarySpaceCleaner;
            // Creates the temporary folder up front, so that `File.Create` inside `Download` does
            // not fail on a missing directory.
            Utilities.CreateDirectory(fileSystem, tempDownloadFolderPath);
        }

        public async Task Download(Stream contentStream, string path, string hash = null)
        {
            // The temporary file name is the hex MD5 of the target path, so a given target path
            // always maps to the same temporary file name.
            var tempFilename = Utilities.GetHexHash(Utilities.ComputeMd5Hash(path));
            var tempPath = FileSystem.Path.Combine(TempDownloadFolderPath, tempFilename);

            try
            {
                Utilities.SafeDelete(FileSystem, path);

                using (Stream outputStream = FileSystem.File.Create(tempPath))
                {
                    await CopyToAsync(contentStream, outputStream).ConfigureAwait(false);

                    // The file system is synced only when the stream is a real `FileStream`. This
                    // happens inside the `using` block, so it runs before the stream is disposed.
                    if (outputStream is FileStream)
                    {
                        FileSystemSyncHandler.SyncFileSystem();
                    }
                }

                if (!string.IsNullOrEmpty(hash))
                {
                    // Compares the MD5 bytes of the written temporary file with the bytes parsed
                    // from the expected hex string. Any difference raises an `ArgumentException`,
                    // which the catch below handles.
                    var isHashRight = Utilities.ComputeMd5HashFromFile(FileSystem, tempPath)
                        .SequenceEqual(Utilities.GetByteHash(hash));

                    if (!isHashRight)
                    {
                        throw new ArgumentException("File hash is wrong!");
                    }
                }

                // The temporary file reaches the target path only after the copy and the optional
                // hash check have both succeeded.
                Utilities.SafeMove(FileSystem, tempPath, path);
            }
            catch (Exception ex)
            {
                // Handles copy errors, hash mismatches and the out-of-space `IOException` the same
                // way: the partial temporary file is removed and the original exception is
                // rethrown.
                Utilities.SafeDelete(FileSystem, tempPath);
                Logger.Warn("File download error: " + ex.Message);

                throw;
            }
        }

        private async Task CopyToAsync(Stream source, Stream destination)
        {
            const int bufferSize = 81920;
            const int freeSpaceMultiplier = 64;

            var buffer = new byte[bufferSize];

            var freeSpaceCheckByteCounter = 0;
            var freeSpaceChecked = false;
            // 81920 × 64 = 5,242,880 bytes. A space check therefore runs after roughly every 5 MiB
            // written, for example on every 64th full-buffer read.
            var freeSpaceCheckLimitBytes = bufferSize * freeSpaceMultiplier;
            int bytesRead;

            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buffer, 0, bytesRead).ConfigureAwait(false);

                freeSpaceCheckByteCounter += bytesRead;
                if (freeSpaceCheckByteCounter >= freeSpaceCheckLimitBytes)
                {
                    await CheckSpaceAndCleanIfNecessary().ConfigureAwait(false);
                }
            }

            // A stream shorter than the limit never triggers a check inside the loop, so it gets
            // exactly one check after the copy ends.
            if (!freeSpaceChecked)
            {
                await CheckSpaceAndCleanIfNecessary().ConfigureAwait(false);
            }


            async Task CheckSpaceAndCleanIfNecessary()
            {
                // Resetting the counter here starts a new 5 MiB window after each check. Setting
                // the flag stops the extra check after the loop.
                freeSpaceCheckByteCounter = 0;
                freeSpaceChecked = true;
                var enoughFreeSpace = MediaLibrarySpaceCleaner.IsEnoughFreeSpace(0);
                if (!enoughFreeSpace)
                {
                    // When space is short, cleanup runs with the configured clean option. A
                    // `false` result aborts the download with an `IOException`.
                    var isCleanupSuccessful = await MediaLibrarySpaceCleaner
                        .CleanUp(null, 0, MediaLibraryCleanOption)
                        .ConfigureAwait(false);
                    if (!isCleanupSuccessful)
                    {
                        throw new IOException("Not enough free space to download file");
                    }
                }
            }
        }
    }
}
