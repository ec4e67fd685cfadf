/*
 * Splits a media file announced by a start-upload message into fixed-size chunks and builds
 * requests that fetch each chunk over an upload connection. The static Factory binds the
 * connection, message and progress callback, and the download task supplies the chunk size. It
 * counts chunks from the announced byte size, and each request pulls its chunk only when its
 * delegate is invoked.
 */
using System;
using System.Threading.Tasks;

using PelriVel;
using PelriVel.Downloader;
using PelriVel.SingleApp;

namespace SingleAppService
{
    public class AppDownloadMediaStrategy : IDownloadStrategy
    {
        private readonly IDataUploadConnection _connection;
        private readonly string _filename;
        private readonly int _filesizeBytes;
        private readonly Func<float> _getProgressFunc;

        public int ChunkSizeKb { get; }

        public AppDownloadMediaStrategy(
            IDataUploadConnection connection,
            StartUploadMediaMessage settings,
            int chunkSizeKb,
            Func<float> getProgressFunc)
        {
            _connection = connection;
            _filename = settings.Filename;
            _filesizeBytes = settings.Size;
            _getProgressFunc = getProgressFunc;
            ChunkSizeKb = chunkSizeKb;
        }

        /// <summary>
        /// The lambda ignores the uri it is given, so strategies built by this factory differ only
        /// in the chunk size passed in.
        /// </summary>
        public static DownloadStrategyFactory Factory(
            IDataUploadConnection connection,
            StartUploadMediaMessage settings,
            Func<float> getProgressFunc) =>
            new DownloadStrategyFactory(
                (uri, chunkSizeKb) => new AppDownloadMediaStrategy(connection, settings, chunkSizeKb, getProgressFunc));

        public Task<int> GetChunkCount()
        {
            var chunkSizeBytes = ChunkSizeKb * 1024;
            // Ceiling division, so a partial last chunk is counted: 2500 bytes with 1 KB chunks
            // gives (2500 + 1023) / 1024 = 3. A size of 0 gives 0 chunks, and ChunkSizeKb must be
            // positive or the division fails.
            var chunkCount = (_filesizeBytes + chunkSizeBytes - 1) / chunkSizeBytes;
            return Task.FromResult(chunkCount);
        }

        public IRequest GetRequest(int chunkIndex)
        {
            // The key includes the chunk size, so the same file fetched with different chunk sizes
            // gets different keys.
            var key = $"app_media_{_filename}_{ChunkSizeKb}";
            return new AppDownloadRequest(
                chunkIndex,
                () => _connection.GetChunk(_filename, chunkIndex, ChunkSizeKb * 1024, _getProgressFunc),
                key);
        }

        public bool IsReponseOk(Response response) => response.Data.IsHashOk(response.Hash);
    }
}
