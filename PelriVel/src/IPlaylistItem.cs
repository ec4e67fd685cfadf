/*
 * Pairs a playlist's PlaylistInfo with its IPlaylist contents.
 */
namespace PelriVel
{
    public interface IPlaylistItem
    {
        PlaylistInfo Info { get; }

        IPlaylist Playlist { get; }
    }
}
