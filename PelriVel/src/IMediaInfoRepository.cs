namespace PelriVel
{
    /// <summary>
    /// Adds no members; it only fixes the item type to IMediaItem.
    /// </summary>
    public interface IMediaInfoRepository : IInfoRepository<IMediaItem>
    {
    }
}
