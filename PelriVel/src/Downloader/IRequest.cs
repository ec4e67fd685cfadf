using System.Threading;
using System.Threading.Tasks;

namespace PelriVel.Downloader
{
    public enum ResponseResult
    {
        Ok,
        Error,
        Canceled,
        /// <summary>
        /// An exception nobody caught stopped the download.
        /// </summary>
        UncaughtDownloadError
    }

    public interface IRequest
    {
        /// <summary>
        /// The token lets a request be canceled while its chunk is being fetched.
        /// </summary>
        Task<Response> Download(CancellationToken token);

        int Index { get; }

        string TaskId { get; }
    }
}
