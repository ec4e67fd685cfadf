using PelriVel;
using LiteDB;

namespace MediaLibrary
{
    /// <summary>
    /// Playlist records in the LiteDB media database.
    /// </summary>
    public sealed class PlaylistInfoRepository : LiteDbRepository<PlaylistInfo>, IPlaylistInfoRepository
    {
        public PlaylistInfoRepository(LiteRepository liteRepository, object lockObject)
            : base(liteRepository, lockObject)
        {
        }
    }
}
