/*
 * Fetches an app package in fixed-size chunks over an upload connection, working the same way as
 * the media strategy. It sizes the chunk count from the package's Size and requests each chunk by
 * PackageId.
 */
using System;
using System.Threading.Tasks;

using PelriVel;
using PelriVel.Downloader;
using PelriVel.SingleApp;

namespace SingleAppService
{
    public class AppDownloadUpdateStrategy : IDownloadStrategy
    {
        private readonly IDataUploadConnection _connection;
        private readonly AppPackage _package;
        private readonly Func<float> _getProgressFunc;

        public int ChunkSizeKb { get; }

        public AppDownloadUpdateStrategy(
            IDataUploadConnection connection,
            AppPackage package,
            int chunkSizeKb,
            Func<float> getProgressFunc)
        {
            _connection = connection;
            _package = package;
            _getProgressFunc = getProgressFunc;
            ChunkSizeKb = chunkSizeKb;
        }

        /// <summary>
        /// Only the chunk size varies between the strategies this factory builds; the uri argument
        /// is not used.
        /// </summary>
        public static DownloadStrategyFactory Factory(
            IDataUploadConnection connection,
            AppPackage package,
            Func<float> getProgressFunc) =>
            new DownloadStrategyFactory(
                (uri, chunkSizeKb) => new AppDownloadUpdateStrategy(connection, package, chunkSizeKb, getProgressFunc));

        public Task<int> GetChunkCount()
        {
            var chunkSizeBytes = ChunkSizeKb * 1024;
            // Rounds up, so 5000 bytes with 4 KB chunks gives (5000 + 4095) / 4096 = 2 chunks;
            // ChunkSizeKb must be positive.
            var chunkCount = (_package.Size + chunkSizeBytes - 1) / chunkSizeBytes;
            return Task.FromResult(chunkCount);
        }

        public IRequest GetRequest(int chunkIndex)
        {
            // The key uses the package Name, while the chunk request below identifies the package
            // by PackageId.
            var key = $"app_package_{_package.Name}_{ChunkSizeKb}";
            return new AppDownloadRequest(
                chunkIndex,
                () => _connection.GetChunk(_package.PackageId, chunkIndex, ChunkSizeKb * 1024, _getProgressFunc),
                key);
        }

        /// <summary>
        /// Acceptance of a chunk depends only on what IsHashOk returns for the response data and
        /// the hash sent with it.
        /// </summary>
        public bool IsReponseOk(Response response) => response.Data.IsHashOk(response.Hash);
    }
}
