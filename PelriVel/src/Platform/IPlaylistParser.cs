/*
 * Turns a platform playlist into an IPlaylist and gives the core name of a playlist item.
 */
using System.Collections.Immutable;

namespace PelriVel.Platform
{
    public interface IPlaylistParser
    {
        IPlaylist Parse(PlatformPlaylist platformPlaylist);

        string GetCoreName(PlatformPlaylistItem item);
    }
}
