/*
 * Turns media and package downloads into download-manager tasks that share one chunk downloader.
 * Media comes from a URI built from the endpoint and runs at low priority. Packages use their Id
 * as the URI, run at high priority, and get a strategy built from the package's chunk count.
 * Otherwise every task is set up the same way: no headers, a timeout of 1000 and redirects
 * allowed. Cancel hands any task back to the manager.
 */
using PelriVel;
using PelriVel.Downloader;
using PelriVel.Platform;
using System.IO;

namespace PlatformService
{
    public class PlatformDownloadService : IPlatformDownloadService
    {
        public string EndPoint { get; }

        public IDownloadManager DownloadManager { get; }

        readonly DownloadStrategyFactory _mediaStrategyFactory;
        readonly DownloadPackageStrategyFactory _packageStrategyFactory;
        readonly IDownloader _chunkDownloader;

        /// <summary>
        /// For example, with endpoint E and media id 42 the URI is E/api/device/0/media/42.
        /// </summary>
        string GetMediaUri(string mediaId) => $"{EndPoint}/api/device/0/media/{mediaId}";

        public PlatformDownloadService(PlatformServiceConfig config, IDownloadManager downloadManager, 
                                       IDownloader chunkDownloader, DownloadPackageStrategyFactory packageStrategyFactory,
                                       DownloadStrategyFactory mediaStrategyFactory)
        {
            EndPoint = config.EndPoint;

            DownloadManager = downloadManager;
            _chunkDownloader = chunkDownloader;

            _mediaStrategyFactory = mediaStrategyFactory;
            _packageStrategyFactory = packageStrategyFactory;
        }

        public IDownloadTask DownloadMedia(string mediaId, Stream output)
        {
            return Download(GetMediaUri(mediaId), output, _mediaStrategyFactory, Priority.Low);
        }

        public IDownloadTask DownloadMedia(string mediaId, string outputFilename, string tempFilePath = null)
        {
            return Download(GetMediaUri(mediaId), outputFilename, _mediaStrategyFactory, Priority.Low, tempFilePath);
        }

        public IDownloadTask DownloadPackage(IPlatformDownloadPackageInfo package, string path, string tempFilePath = null)
        {
            // Wraps the package factory so the requested chunk size is ignored and the package's
            // ChunkCount is passed instead.
            var factory = new DownloadStrategyFactory((packageId, chunkSizeKb) => _packageStrategyFactory(packageId, package.ChunkCount));
            return Download(package.Id, path, factory, Priority.High, tempFilePath: tempFilePath);
        }

        public IDownloadTask DownloadPackage(IPlatformDownloadPackageInfo package, Stream output)
        {
            var factory = new DownloadStrategyFactory((packageId, chunkSizeKb) => _packageStrategyFactory(packageId, package.ChunkCount));
            return Download(package.Id, output, factory, Priority.High);
        }

        public void Cancel(IDownloadTask task) => DownloadManager.Cancel(task);

        IDownloadTask Download(string uri, string outputFilename, DownloadStrategyFactory downloadStrategyFactory,
                               Priority priority = Priority.Low, string tempFilePath = null)
        {
            // Headers are null, so these requests carry none of the auth headers that
            // AuthDataHandler builds.
            var config = new DownloadTaskConfig(uri: uri, downloader: _chunkDownloader, downloadStrategyFactory, 
                                                headers: null, timeout: 1000, priority: priority, enableRedirect: true);

            return DownloadManager.Download(config, outputFilename, tempFilePath);
        }

        IDownloadTask Download(string uri, Stream output, DownloadStrategyFactory downloadStrategyFactory, Priority priority = Priority.Low)
        {
            var config = new DownloadTaskConfig(uri: uri, downloader: _chunkDownloader, downloadStrategyFactory, 
                                                headers: null, timeout: 1000, priority: priority, enableRedirect: true);
            return DownloadManager.Download(config, output);
        }
    }
}
