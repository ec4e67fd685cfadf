/*
 * Downloads a platform package as a fixed number of chunks. Factory captures the endpoint, auth
 * handler, timeout, HTTP client and route builder, then creates one strategy per package id and
 * chunk count. GetRequest turns a chunk index into a PlatformRequest that performs the GET only
 * when invoked. IsReponseOk accepts a chunk only when the MD5 of its data equals the hash it
 * carries. The route builder prefixes the endpoint to both the chunk route and the task id.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Downloader;
using PelriVel.Platform;
using HttpClientWrapper;

namespace PlatformService
{
    public class PlatformPackageStrategy : IDownloadStrategy
    {
        private readonly int _chunkCount;
        private readonly IHttpClient _httpClient;
        private readonly TimeSpan _chunkDownloadTimeout;
        public string EndPoint { get; }
        public string PackageId { get; }
        public IAuthDataHandler AuthDataHandler { get; }
        public IPlatformPackageStrategyRouteBuilder RouteBuilder { get; }

        public PlatformPackageStrategy(string endPoint,
                                       string packageId,
                                       int chunkCount,
                                       IAuthDataHandler authDataHandler,
                                       TimeSpan chunkDownloadTimeout,
                                       IHttpClient httpClient,
                                       IPlatformPackageStrategyRouteBuilder routeBuilder)
        {
            // This assertion runs only in debug builds. In other builds a zero or negative count
            // is stored unchecked.
            Debug.Assert(chunkCount > 0);
            EndPoint = endPoint;
            PackageId = packageId;
            _chunkCount = chunkCount;
            _chunkDownloadTimeout = chunkDownloadTimeout;
            _httpClient = httpClient;
            AuthDataHandler = authDataHandler;
            RouteBuilder = routeBuilder;
        }

        public static DownloadPackageStrategyFactory Factory(string endPoint,
                                                             IAuthDataHandler authDataHandler,
                                                             TimeSpan chunkDownloadTimeout,
                                                             IHttpClient httpClient,
                                                             IPlatformPackageStrategyRouteBuilder routeBuilder)
            => new DownloadPackageStrategyFactory((packageId, chunkCount) =>
                new PlatformPackageStrategy(endPoint,
                        packageId,
                        chunkCount,
                        authDataHandler,
                        chunkDownloadTimeout,
                        httpClient,
                        routeBuilder));

        /// <summary>
        /// The count comes from the caller, so no request is made to learn it.
        /// </summary>
        public Task<int> GetChunkCount() => Task.FromResult(_chunkCount);

        public IRequest GetRequest(int chunkIndex)
        {
            // The URI and task id are built once per request. The lambda defers the GET, and
            // AuthDataHandler.Headers is read each time the request runs.
            var uri = RouteBuilder.DownloadChunkUri(PackageId, chunkIndex);
            var taskId = RouteBuilder.TaskId(PackageId);
            return new PlatformRequest(chunkIndex,
                () => _httpClient.GetAsync(uri, _chunkDownloadTimeout, AuthDataHandler.Headers),
                taskId);
        }

        /// <summary>
        /// Compares the computed MD5 with the response hash byte by byte. Any difference in length
        /// or content rejects the chunk.
        /// </summary>
        public bool IsReponseOk(Response response) =>
            Utilities.ComputeMd5Hash(response.Data).SequenceEqual(response.Hash);
    }

    public class PlatformPackageStrategyRouteBuilder : IPlatformPackageStrategyRouteBuilder
    {
        public string EndPoint { get; }

        public PlatformPackageStrategyRouteBuilder(string endPoint)
        {
            EndPoint = endPoint;
        }

        public string DownloadChunkUri(string packageId, int chunkIndex)
            => EndPoint + PlatformRoutes.PackageChunk(packageId, chunkIndex);

        /// <summary>
        /// The task id is a URL built by string concatenation, not through PlatformRoutes.
        /// </summary>
        public string TaskId(string packageId) => EndPoint + "/api/v1/available-packages/" + packageId;
    }
}
