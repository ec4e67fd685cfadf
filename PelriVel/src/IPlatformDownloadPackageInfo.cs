/*
 * Package info extended with a platform id and a chunk count.
 */
namespace PelriVel
{
    public interface IPlatformDownloadPackageInfo : IPackageInfo
    {
        int ChunkCount { get; }

        string Id { get; }
    }
}
