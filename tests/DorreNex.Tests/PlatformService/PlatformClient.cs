using System;
using System.IO;
using DorreNexStaging.Models.Fakes;
using Downloader;
using HttpClientWrapper;
using PelriVel;
using PlatformService;

namespace DorreNex.Tests.PlatformService
{
    /// <summary>
    /// The platform client and its downloads, joined as CompositionRoot joins them, against the
    /// stand-in; caches and temporary files go to a scratch folder.
    /// </summary>
    public sealed class PlatformClient : IDisposable
    {
        public string Folder { get; } = Directory.CreateTempSubdirectory("platform-client-").FullName;
        public IHttpClient HttpClient { get; } = HttpClientManager.GetClient(null);
        public PlatformServiceConfig Config { get; }
        public PlatformServiceRequestWrapper RequestWrapper { get; } = new PlatformServiceRequestWrapper();
        public global::PlatformService.PlatformService Service { get; }
        public PlatformDownloadService DownloadService { get; }
        public DownloadManager DownloadManager { get; }

        public PlatformClient(string endPoint)
        {
            Config = new PlatformServiceConfig(endPoint, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
            var authDataProvider = new SimpleAuthDataProvider(new AccessToken("device-token"));
            var headerGenerator = new HeaderGenerator("km-device-auth", authDataProvider);
            // The token is fixed and sent in the km-device-auth header, and token refresh and
            // registration status come from fakes.
            var authDataHandler = new AuthDataHandler(authDataProvider, headerGenerator, new FakeRefreshAccessTokenService(), new FakeRegistrationStatusProvider());

            // One cache is shared by the chunk downloader and the download manager, and it lives
            // under Folder, so Dispose removes it.
            var cache = new FolderDownloadCache(new CacheConfig { CachePath = Path.Combine(Folder, "chunks"), CleanTimeout = TimeSpan.FromDays(1) });
            var chunkDownloader = new ChunkDownloader(new DownloaderConfig(), cache);
            DownloadManager = new DownloadManager(new DownloadManagerConfig { TempDownloadFolderPath = Path.Combine(Folder, "temp") }, new FakeFreeSpaceManager(), cache);
            var packageStrategyFactory = PlatformPackageStrategy.Factory(endPoint, authDataHandler, Config.ChunkDownloadTimeout, HttpClient,
                new PlatformPackageStrategyRouteBuilder(endPoint));
            var mediaStrategyFactory = HttpDownloadStrategy.Factory(HttpClient, Config.ChunkDownloadTimeout, headerGenerator, "content-md5");

            // Service and DownloadService share the config, manager, chunk downloader and strategy
            // factories, so downloads from either go through one manager and one cache.
            Service = new global::PlatformService.PlatformService(HttpClient, authDataHandler, Config, RequestWrapper,
                DownloadManager, chunkDownloader, packageStrategyFactory, mediaStrategyFactory);
            DownloadService = new PlatformDownloadService(Config, DownloadManager, chunkDownloader, packageStrategyFactory, mediaStrategyFactory);
        }

        /// <summary>
        /// The manager is disposed before the folder is deleted, since its temp and cache folders
        /// lie inside it.
        /// </summary>
        public void Dispose()
        {
            DownloadManager.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
