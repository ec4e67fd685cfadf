/*
 * Keeps a LiteDB snapshot of the media info, media image and playlist info repositories in
 * "temp-media-info.db", and can copy that snapshot back over a repository file. The Service base
 * is given the name and the interval from DbBackupServiceConfig. Each RunMethod call rebuilds the
 * snapshot from scratch and then asks the file system sync handler to sync.
 * RestoreBackupRepository is static and needs no instance.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Services;
using LiteDB;

namespace DorreNex
{
    public class DbBackupService : Service
    {
        public IMediaInfoRepository MediaInfoRepository { get; }
        public IMediaImageRepository MediaImageRepository { get; }
        public IPlaylistInfoRepository PlaylistInfoRepository { get; }
        public IFileSystemSyncHandler FileSystemSyncHandler { get; }
        public string MediaInfoRepositoryPath { get; }

        public DbBackupService(
            IMediaImageRepository mediaImageRepository,
            IMediaInfoRepository mediaInfoRepository, 
            IPlaylistInfoRepository playlistInfoRepository,
            IFileSystemSyncHandler fileSystemSyncHandler,
            DbBackupServiceConfig config)
            : base("DbBackupService", config.Interval)
        {
            MediaInfoRepository = mediaInfoRepository;
            MediaImageRepository = mediaImageRepository;
            PlaylistInfoRepository = playlistInfoRepository;
            FileSystemSyncHandler = fileSystemSyncHandler;

            MediaInfoRepositoryPath = config.MediaInfoRepositoryPath;
        }

        public static void RestoreBackupRepository(string mediaInfoRepositoryPath)
        {
            // With no snapshot file this is a no-op, so the existing repository file is left as it
            // is.
            if (!File.Exists("temp-media-info.db"))
                return;

            // The overwrite flag is true, so any file already at the target path is replaced by
            // the snapshot.
            File.Copy("temp-media-info.db", mediaInfoRepositoryPath, true);
        }

        protected override Task RunMethod()
        {
            // The old snapshot is removed first. Upsert into an existing file would otherwise keep
            // records that have since been deleted from the live repositories.
            Utilities.SafeDelete("temp-media-info.db");

            // The repository is disposed before the sync call below, so the snapshot file is
            // closed when the sync is requested.
            using (var repo = new LiteRepository("temp-media-info.db"))
            {
                repo.Upsert(MediaInfoRepository.GetAll());
                repo.Upsert(MediaImageRepository.GetAll());
                repo.Upsert(PlaylistInfoRepository.GetAll());
            }

            FileSystemSyncHandler.SyncFileSystem();

            return Task.CompletedTask;
        }
    }

    public class DbBackupServiceConfig
    {
        public string MediaInfoRepositoryPath { get; private set; }
        public TimeSpan Interval { get; private set; }

        public DbBackupServiceConfig(string mediaInfoRepositoryPath, TimeSpan interval)
        {
            MediaInfoRepositoryPath = mediaInfoRepositoryPath;
            Interval = interval;
        }
    }
}
