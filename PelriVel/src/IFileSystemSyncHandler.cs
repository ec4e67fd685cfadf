namespace PelriVel
{
    /// <summary>
    /// Обработчик синхронизации файловой системы
    /// </summary>
    public interface IFileSystemSyncHandler
    {
        /// <summary>
        /// Synchronises the device file system.
        /// </summary>
        void SyncFileSystem();
    }
}
