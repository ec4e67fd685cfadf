using PelriVel;
using LiteDB;

namespace MediaLibrary
{
    /// <summary>
    /// Media records in the LiteDB media database.
    /// </summary>
    public sealed class MediaInfoRepository : LiteDbRepository<IMediaItem>, IMediaInfoRepository
    {
        public MediaInfoRepository(LiteRepository liteRepository, object lockObject)
            : base(liteRepository, lockObject)
        {
        }
    }
}
