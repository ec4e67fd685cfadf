namespace PelriVel.Platform
{
    /// <summary>
    /// Builds the platform uris of a package download.
    /// </summary>
    public interface IPlatformPackageStrategyRouteBuilder
    {
        string DownloadChunkUri(string packageId, int chunkIndex);

        string TaskId(string packageId);
    }
}
