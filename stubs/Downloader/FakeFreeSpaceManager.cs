// Stand-in for the Downloader library (not served), written from its callers:
// never asks to shrink the chunk cache.
using PelriVel.Downloader;

namespace Downloader
{
    public class FakeFreeSpaceManager : IDownloaderFreeSpaceManager
    {
        public bool ShouldShrinkChunkDatabase(string downloadPath) => false;
    }
}
