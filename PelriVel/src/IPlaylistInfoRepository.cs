namespace PelriVel
{
    /// <summary>
    /// Adds no members; it only fixes the item type to PlaylistInfo.
    /// </summary>
    public interface IPlaylistInfoRepository : IInfoRepository<PlaylistInfo>
    {
    }
}
