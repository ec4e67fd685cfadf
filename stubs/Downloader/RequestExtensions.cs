// Stand-in for the Downloader library (not served), written from its callers:
// helpers for IRequest implementations.
using System;
using System.IO;
using System.Threading.Tasks;
using PelriVel.Downloader;

namespace Downloader
{
    public static class RequestExtensions
    {
        /// <summary>
        /// Runs a chunk download; an exception becomes an error response.
        /// </summary>
        public static async Task<Response> DownloadWrapper(Func<Task<Response>> download)
        {
            try
            {
                return await download().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return Response.Error(ex.Message);
            }
        }

        /// <summary>
        /// Reads the rest of the stream.
        /// </summary>
        public static async Task<byte[]> GetData(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory).ConfigureAwait(false);
                return memory.ToArray();
            }
        }
    }
}
