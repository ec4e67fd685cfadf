/*
 * A strategy builds a request for each chunk index, reports the chunk count and checks responses;
 * the two delegates build strategies from a URI or from a package id.
 */
using System.Threading.Tasks;

namespace PelriVel.Downloader
{
    public delegate IDownloadStrategy DownloadStrategyFactory(string uri, int chunkSizeKb);

    public delegate IDownloadStrategy DownloadPackageStrategyFactory(string packageId, int chunkCount);

    public interface IDownloadStrategy
    {
        IRequest GetRequest(int chunkIndex);

        Task<int> GetChunkCount();

        bool IsReponseOk(Response response);
    }
}
