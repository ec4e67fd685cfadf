using System;
using System.Threading;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Downloader;

namespace SingleAppService
{
    /// <summary>
    /// One chunk download request; Index marks which chunk it is in the responses.
    /// </summary>
    public class AppDownloadRequest : IRequest
    {
        private readonly Func<Task<Chunk>> _responseTaskFunc;

        public int Index { get; }

        public string TaskId { get; }

        public AppDownloadRequest(int index, Func<Task<Chunk>> responseTaskFunc, string taskId)
        {
            Index = index;
            TaskId = taskId;
            _responseTaskFunc = responseTaskFunc;
        }

        /// <summary>
        /// Requests the chunk asynchronously and returns answer
        /// with the received chunk data.
        /// A canceled or failed request is reported in the returned response.
        /// </summary>
        /// <param name="token">The token to cancel downloading</param>
        /// <returns>The response of the chunk download request.</returns>
        public async Task<Response> Download(CancellationToken token)
        {
            try
            {
                // Every exception, including one from the chunk task, is turned into an error
                // response, so the caller never sees it thrown.
                return await DownloadInner(token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Debug(string.Format("App download error: {0}", e.Message));
                return Response.Error($"{e.Message}:\n{e.StackTrace}");
            }
        }

        private async Task<Response> DownloadInner(CancellationToken token)
        {
            // Cancellation is checked before and after fetching, and each check returns Canceled
            // with the chunk index instead of throwing.
            if (token.IsCancellationRequested)
            {
                return Response.Canceled(Index);
            }

            // Get response asynchronously
            var response = await _responseTaskFunc().ConfigureAwait(false);
            // The fetch itself is not passed the token, so a cancel during it is only noticed here
            // and the data is discarded.
            if (token.IsCancellationRequested)
            {
                return Response.Canceled(Index);
            }

            // The chunk hash is converted into bytes for the response; a conversion failure ends
            // up in the catch block as an error response.
            byte[] byteHash = Utilities.GetByteHash(response.Hash);
            return Response.Ok(Index, response.Data, byteHash);
        }
    }
}
