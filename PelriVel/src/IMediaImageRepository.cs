namespace PelriVel
{
    /// <summary>
    /// Adds no members; it only fixes the item type to MediaImage.
    /// </summary>
    public interface IMediaImageRepository : IInfoRepository<MediaImage>
    {
    }
}
