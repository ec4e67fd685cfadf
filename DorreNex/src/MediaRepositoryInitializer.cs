/*
 * Opens the LiteDB database that holds media items, media images and playlists, and checks each
 * repository by reading everything and then adding and removing a test record. If the check fails,
 * the repositories are disposed, a backup is restored and the open is tried again. If that also
 * fails, the database file is deleted and opened afresh. All three repositories share one
 * LiteRepository and one lock object.
 */
using PelriVel;
using LiteDB;
using MediaLibrary;
using System;
using System.IO;
using System.Linq;

namespace DorreNex
{
    public class MediaRepositoryInitializer
    {
        public string MediaInfoRepositoryPath { get; }

        public MediaRepositoryInitializer(string mediaInfoRepositoryPath)
        {
            MediaInfoRepositoryPath = mediaInfoRepositoryPath;
        }

        public void GetMediaRepositories(string path, out MediaImageRepository mediaImageRepository, out MediaInfoRepository mediaInfoRepository, out PlaylistInfoRepository playlistInfoRepository)
        {
            var success = GetMediaRepositoriesInner(MediaInfoRepositoryPath, out mediaImageRepository, out mediaInfoRepository, out playlistInfoRepository);
            if (success)
            {
                return;
            }

            // The repositories from the failed attempt are disposed before the backup restore
            // touches the database file.
            mediaInfoRepository.Dispose();
            mediaImageRepository.Dispose();
            playlistInfoRepository.Dispose();
            DbBackupService.RestoreBackupRepository(MediaInfoRepositoryPath);

            success = GetMediaRepositoriesInner(MediaInfoRepositoryPath, out mediaImageRepository, out mediaInfoRepository, out playlistInfoRepository);
            if (success)
            {
                return;
            }

            mediaInfoRepository.Dispose();
            mediaImageRepository.Dispose();
            playlistInfoRepository.Dispose();
            // Deleting the file discards all stored media data; the open that follows creates a
            // new database at the same path.
            File.Delete(MediaInfoRepositoryPath);
            GetMediaRepositoriesInner(MediaInfoRepositoryPath, out mediaImageRepository, out mediaInfoRepository, out playlistInfoRepository);
        }

        private static bool GetMediaRepositoriesInner(string path, out MediaImageRepository mediaImageRepository, out MediaInfoRepository mediaInfoRepository, out PlaylistInfoRepository playlistInfoRepository)
        {
            // The parent folder is created first so LiteRepository can create the database file
            // when it does not exist yet.
            Utilities.CreateDirectory(Path.GetDirectoryName(path));

            var liteDbRepository = new LiteRepository(path);
            // A single lock is shared because all three repositories work on the same
            // LiteRepository instance.
            var repositoryLocker = new object();
            mediaImageRepository = new MediaImageRepository(liteDbRepository, repositoryLocker);
            mediaInfoRepository = new MediaInfoRepository(liteDbRepository, repositoryLocker);
            playlistInfoRepository = new PlaylistInfoRepository(liteDbRepository, repositoryLocker);

            // The test records use fixed ids and are removed right after insertion, so a healthy
            // database is left as it was.
            var emptyMediaInfo = new MediaItem(string.Empty, true, "test", string.Empty, "__test-id__", 0, null);
            var emptyMediaImage = new MediaImage("__test-media-image-id__", new byte[0]);
            var emptyPlaylistInfo = new PlaylistInfo(string.Empty, string.Empty, string.Empty, "__test-playlist-info__");
            // All three checks run even when an earlier one fails, and the open counts as a
            // success only when every check passes.
            var successInfo = TestRepository(mediaInfoRepository, emptyMediaInfo);
            var successImage = TestRepository(mediaImageRepository, emptyMediaImage);
            var successPlaylist = TestRepository(playlistInfoRepository, emptyPlaylistInfo);
            return successInfo && successImage && successPlaylist;
        }

        internal static bool TestRepository<T>(LiteDbRepository<T> repository, T testItem) where T : class, IIdentifiable
        {
            try
            {
                // Check if there is an error inside the database
                var _ = repository.GetAll().ToList();
                // A write and a delete follow the full read so that the write path is exercised as
                // well; an exception from any of these steps counts as corruption.
                repository.Add(testItem);
                repository.Remove(testItem.Id);
            }
            catch (Exception ex)
            {
                Logger.Error($"Media info repository is corrupted! Drop it: {ex.Message}");
                return false;
            }

            return true;
        }
    }
}
