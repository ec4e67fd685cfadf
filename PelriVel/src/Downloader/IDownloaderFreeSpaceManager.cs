/*
 * Decides, for a download path, whether the chunk database should shrink.
 */
namespace PelriVel.Downloader
{
    public interface IDownloaderFreeSpaceManager
    {
        bool ShouldShrinkChunkDatabase(string downloadPath);
    }
}
