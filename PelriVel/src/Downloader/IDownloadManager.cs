using System;
using System.IO;

namespace PelriVel.Downloader
{
    public interface IDownloadManager : IDisposable
    {
        string TempDownloadFolderPath { get; }

        /// <summary>
        /// Cancels the given task.
        /// </summary>
        void Cancel(IDownloadTask task);

        /// <summary>
        /// Tasks are looked up by uri, which FindTask also uses.
        /// </summary>
        bool IsLoading(string uri);

        /// <summary>
        /// By default output is left open after the task finishes, so the caller still owns it.
        /// </summary>
        IDownloadTask Download(
            DownloadTaskConfig config,
            Stream output,
            bool leaveOutputOpen = true);
        
        /// <summary>
        /// Downloads into the named file, through tempFilePath (or a file in TempDownloadFolderPath
        /// when null) until the download completes.
        /// </summary>
        IDownloadTask Download(DownloadTaskConfig config, string outputFilename, string tempFilePath = null);

        IDownloadTask FindTask(string uri);
    }
}
