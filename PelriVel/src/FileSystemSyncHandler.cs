/*
 * Flushes file system buffers by running the sync command through the injected terminal. The
 * result is ignored.
 */
namespace PelriVel
{
    public sealed class FileSystemSyncHandler : IFileSystemSyncHandler
    {
        public ITerminal Terminal { get; }

        public FileSystemSyncHandler(ITerminal terminal)
        {
            Terminal = terminal;
        }

        public void SyncFileSystem() => Terminal.Execute("sync");
    }
}
