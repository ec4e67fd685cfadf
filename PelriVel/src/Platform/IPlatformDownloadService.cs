/*
 * Platform endpoint for media and package downloads. Each kind can write into a caller's Stream or
 * into a file path, which can go through an optional temp file path. Each download returns an
 * IDownloadTask, and Cancel takes such a task.
 */
using System.IO;
using PelriVel.Downloader;

namespace PelriVel.Platform
{
    public interface IPlatformDownloadService
    {
        string EndPoint { get; }

        IDownloadTask DownloadMedia(string mediaId, Stream output);

        IDownloadTask DownloadMedia(string mediaId, string outputFilename, string tempFilePath = null);

        IDownloadTask DownloadPackage(IPlatformDownloadPackageInfo package, Stream output);

        IDownloadTask DownloadPackage(
            IPlatformDownloadPackageInfo package,
            string path,
            string tempFilePath = null);

        void Cancel(IDownloadTask task);
    }
}
