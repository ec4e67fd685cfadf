/*
 * Ordered playlist entries with conversion between app-side and core-side playlist indices.
 */
using System.Collections.Generic;

namespace PelriVel
{
    public interface IPlaylist
    {
        IReadOnlyList<PlaylistEntry> Entries { get; }

        int AppToCoreIndex(int appPlaylistIndex);

        int CoreToAppIndex(int corePlaylistIndex);
    }
}
