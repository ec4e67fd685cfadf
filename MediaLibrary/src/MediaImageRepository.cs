using PelriVel;
using LiteDB;

namespace MediaLibrary
{
    /// <summary>
    /// Media previews in the LiteDB media database, keyed by media id.
    /// </summary>
    public sealed class MediaImageRepository : LiteDbRepository<MediaImage>, IMediaImageRepository
    {
        public MediaImageRepository(LiteRepository liteRepository, object lockObject)
            : base(liteRepository, lockObject)
        {
        }
    }
}
