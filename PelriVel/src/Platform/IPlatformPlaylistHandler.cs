/*
 * Applies a platform playlist and returns a MediaLibraryUpdateResult.
 */
using System.Threading.Tasks;

namespace PelriVel.Platform
{
    public interface IPlatformPlaylistHandler
    {
        Task<MediaLibraryUpdateResult> HandlePlaylist(PlatformPlaylist platformPlaylist);
    }
}
