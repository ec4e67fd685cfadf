/*
 * Builds the application's object graph in a DryIoc container from the parsed config, the local
 * config and an access token. Settings objects go in first as ready instances, then most services
 * are registered as singletons that are created on first resolve. Where one interface has several
 * implementations, int service keys from the nested enums tell them apart, and parameter rules
 * feed config values or keyed services into constructors. Some objects are resolved or built while
 * registration is still running, so everything they depend on must already be registered at that
 * point. The OS and the device type choose between alternative implementations.
 */
using Box;
using Box.PowerManagement;
using BaseRequestController;
using CoreService;
using Downloader;
using DryIoc;
using LogStorage;
using Nito.AsyncEx;
using PlatformService;
using SettingsWebServer;
using SingleAppService;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Wifi;
using MediaLibrary;
using PelriVel;
using PelriVel.ArtNet;
using PelriVel.Box;
using PelriVel.CustomCms;
using PelriVel.Downloader;
using PelriVel.Platform;
using PelriVel.Wifi;
using TcpEx;
using HttpClientWrapper;
using System.IO.Abstractions;
using ArtNet.Sockets;
using ArtNet.Crm;
using Webpage = PelriVel.Webpage;
using SingleApp = PelriVel.SingleApp;
using Services = PelriVel.Services;
using TimeProvider = PelriVel.TimeProvider;
using DorreNexStaging.Models.Fakes;
using SingleAppService.CustomCms;

namespace DorreNex
{
    public static class CompositionRoot
    {
        public static void ConfigureContainer(
            IContainer container,
            DorreNexConfig config,
            DorreNexLocalConfig localConfig,
            AccessToken token)
        {
            // UseInstance registers each settings object under the static type of the argument, so
            // any constructor asking for that type receives this exact object; two settings of the
            // same type would need keys, as the cache configs below do.
            container.UseInstance(config.DeviceType);
            container.UseInstance(config.IrClientSettigns);
            container.UseInstance(config.TimerSettings);
            container.UseInstance(config.WebpageSettings);
            // Nested settings are registered on their own so services can depend on the sub-object
            // alone rather than on the whole webpage settings.
            container.UseInstance(config.WebpageSettings.RsaSettings);
            container.UseInstance(config.WebpageSettings.RsaSettings.KeyGeneratorSettings);
            container.UseInstance(config.WebpageSettings.RequestHandlerSettings);
            container.UseInstance(config.WebpageSettings.LoginTimeoutProviderSettings);
            container.UseInstance(config.CoreServerSettings);
            container.UseInstance(config.DownloaderSettings);
            container.UseInstance(config.LogStorageSettings);
            container.UseInstance(config.LogStorageSettings.MessageLogStorageSettings);
            container.UseInstance(config.LogStorageSettings.AnalyticReportStorageSettings);
            container.UseInstance(config.ScheduleRepositorySettings);
            container.UseInstance(config.BaseControllerSettings);
            container.UseInstance(config.DownloadManagerSettings);
            container.UseInstance(config.PlatformServiceSettings);
            container.UseInstance(config.BootloadManagerSettings);
            container.UseInstance(config.AppServiceSettings);
            container.UseInstance(config.AppServiceSettings.DataUploadSettings);
            container.UseInstance(config.LedServiceSettings);
            container.UseInstance(config.InstallTimeSettings);
            container.UseInstance(config.UpdateNetworksSettings);
            container.UseInstance(config.FirmwareDownloadSettings);
            container.UseInstance(config.BoxWallActivatorSettings);
            container.UseInstance(config.CacheServiceSettings);
            // Downloader and package cache settings share the CacheConfig type, so each is stored
            // under its own int key; the caches registered later ask for one of these keys.
            container.UseInstance(config.DownloaderCacheSettings, serviceKey: (int)CacheConfigType.Downloader);
            container.UseInstance(config.PackageCacheSettings, serviceKey: (int)CacheConfigType.Package);
            container.UseInstance(config.WifiManagerSettings); 
            container.UseInstance(config.MediaLibrarySettings);
            container.UseInstance(config.SpaceCleanerSettings);
            container.UseInstance(config.WallManagerSettings);
            container.UseInstance(config.PlatformInfoUpdaterSettings);
            container.UseInstance(config.UdpBroadcastServiceSettings);
            container.UseInstance(config.PackageUpdateServiceSettings);
            container.UseInstance(config.ConnectionStateServiceSettings);
            container.UseInstance(config.CustomCmsClientSettings);
            container.UseInstance(config.SshTunnelHandlerSettings);
            container.UseInstance(config.WebpageTokenRepositorySettings);
            // The access token passed in by the caller is shared as a single instance with every
            // consumer.
            container.UseInstance(token); 
            // These settings are computed by methods on the config once, here, and the resulting
            // objects are what consumers receive.
            container.UseInstance(config.GetCoreServiceSettings());
            container.UseInstance(config.GetBackupServiceSettings());
            container.UseInstance(config.GetPackageDownloaderSettings());
            container.UseInstance(config.GetFirmwareSettingsManagerSettings());
            container.UseInstance(config.GetDeviceInfoProviderSettings());

            // A missing custom CMS section is replaced with defaults and written back into
            // localConfig itself, so readers of the local config interfaces see the same object
            // that is registered on the next line.
            if (localConfig.CustomCmsConfig == null)
            {
                localConfig.CustomCmsConfig = CustomCmsClientLocalConfig.GetDefaultConfig();
            }

            container.UseInstance(localConfig.CustomCmsConfig);

            // One localConfig instance is registered under both the writable and the read-only
            // interface, so writes through IDorreNexLocalConfig are seen by every reader.
            container.UseInstance<IDorreNexLocalConfig>(localConfig);
            container.UseInstance<IReadOnlyDorreNexLocalConfig>(localConfig);

            // One AsyncLock is created here and handed to every constructor that asks for
            // AsyncLock, so code holding it is serialized across all those services.
            var mutex = new AsyncLock();
            container.Use(mutex);

            // The arguments are passed as given; the single config object is later used to build
            // the TCP client on non-BrowserPlayer devices.
            var clientConfig = new TcpClientConfig(1024, true, true);
            container.UseInstance(clientConfig);

            // The message table is read from a YAML file while the container is being built, so a
            // missing or malformed file surfaces here rather than on first use.
            var messageManager = GetMessageManager(config.MessagesFilePath);
            container.UseInstance<IMessageManager>(messageManager);

            // Parameters.Of.Type<string> supplies this value to every string parameter of the
            // constructor, not only to one of them.
            container.Register<ILocalConfigProvider, LocalConfigProvider>(
                Reuse.Singleton,
                made: Parameters.Of.Type<string>(_ => config.LocalConfigPath));
            container.Register<ITimeProvider, TimeProvider>(Reuse.Singleton);
            container.Register<IFileSystemSyncHandler, FileSystemSyncHandler>(Reuse.Singleton);
            // Registered without Reuse, so every resolve yields a new server with its own message
            // processor from the factory; the setup flag lets DryIoc accept a disposable
            // transient, which the container does not dispose, so each consumer owns the server it
            // gets.
            container.Register<ITcpServer<byte[]>, TcpServer<byte[]>>(
                made: Parameters.Of.Type<Func<IMessageProcessor<byte[]>>>(
                    _ => JsonMessageProcessor.Factory()),
                setup: Setup.With(allowDisposableTransient: true));
            // Also transient; each request handler receives the core server's request timeout from
            // config for its TimeSpan parameter.
            container.Register<IRequestHandler<int, CoreMessage>, RequestHandler<int, CoreMessage>>(
                made: Parameters.Of.Type<TimeSpan>(_ => config.CoreServerSettings.RequestTimeout),
                setup: Setup.With(allowDisposableTransient: true));
            // Registration status comes from a fake implementation in every configuration built
            // here.
            container.Register<IRegistrationStatusProvider, FakeRegistrationStatusProvider>(Reuse.Singleton);
            container.Register<ICoreServer, CoreServer>(Reuse.Singleton);

            // Comparing with true means only an explicit true selects the fake; in that case a
            // ready FakeCoreService instance is used instead of a container-built service.
            if (config.UseFakeCore == true)
            {
                Logger.Error("CAUTION! FAKE CORE IS USED!");

                container.UseInstance<ICoreService>(new FakeCoreService(true, true, "crm/playlist.txt"));
            }
            else
            {
                container.Register<ICoreService, CoreService.CoreService>(Reuse.Singleton);
            }

            // The mapping makes ICoreStatusProvider resolve to whatever ICoreService registration
            // won above, so the fake and real paths both serve status from the same object.
            container.RegisterMapping<ICoreStatusProvider, ICoreService>();

            container.Register<IProxySettingsProvider, ProxySettingsProvider>(Reuse.Singleton);
            // The HTTP client comes from a static factory; the container resolves the proxy
            // settings provider and passes it in, and the singleton keeps the one client for the
            // whole run.
            container.Register<IHttpClient>(
                Reuse.Singleton,
                made: Made.Of(() => HttpClientManager.GetClient(Arg.Of <IProxySettingsProvider>())));

            container.Register<IFileSystem, FileSystem>(Reuse.Singleton);
            container.Register<IWallManager, WallManager>(Reuse.Singleton);
            // The wall manager singleton is also exposed as an IDevicePowerManager under the
            // WallManager key, while the schedule facade gets the ScheduleFacade key; the schedule
            // handler and schedule generator each pick one by key.
            container.RegisterMapping<IDevicePowerManager, IWallManager>(((int)DevicePowerManagerType.WallManager));
            container.Register<IDevicePowerManager, SchedulePowerManagerFacade>(Reuse.Singleton, serviceKey: (int)DevicePowerManagerType.ScheduleFacade);
            container.Register<ILicenseManager, LicenseManager>(Reuse.Singleton);
            container.Register<IDeviceModeManager, DeviceModeManager>(Reuse.Singleton);
            container.Register<ITimer, DeviceTimer>(Reuse.Singleton);
            container.Register<IPingClient, PingClient>(Reuse.Singleton);
            container.Register<IInterfaceNameParser, InterfaceNameParser>(Reuse.Singleton);
            container.Register<IInterfaceInfoParser, InterfaceInfoParser>(Reuse.Singleton);
            container.Register<IColorSettingsManager, ColorSettingsManager>(Reuse.Singleton);
            // The concrete type is registered first so that resolving either TimeZoneManager or
            // ITimeZoneManager returns the same instance.
            container.Register<TimeZoneManager>(Reuse.Singleton);
            container.RegisterMapping<ITimeZoneManager, TimeZoneManager>();
            container.Register<IEmergencyStopStatusProvider, EmergencyStopStatusProvider>(Reuse.Singleton);
            container.Register<ICustomCmsClient, CustomCmsClient>(
                Reuse.Singleton,
                made: Parameters.Of.Type<TimeSpan>(_ => config.CustomCmsClientSettings.RequestTimeout));

            // The lambda runs when the client service is created, not now, so it can resolve the
            // App request handler even though that handler is registered further down.
            container.Register<ICustomCmsClientService, CustomCmsClientService>(
                Reuse.Singleton,
                made: Parameters.Of.Type<PelriVel.WebServer.IWebRequestHandler>(
                    _ => container.Resolve<PelriVel.WebServer.IWebRequestHandler>((int)WebServerType.App)));

            // Every string parameter of the header generator receives this fixed literal.
            container.Register<IHeaderGenerator, PlatformService.HeaderGenerator>(
                Reuse.Singleton,
                made: Parameters.Of.Type<string>(_ => "km-device-auth"));

            container.Register<IAuthDataHandler, PlatformService.AuthDataHandler>(Reuse.Singleton);
            container.Register<IAuthDataProvider, PlatformService.SimpleAuthDataProvider>(Reuse.Singleton);
            // Access tokens are served by the same singleton as auth data, through a mapping
            // rather than a second instance.
            container.RegisterMapping<IAccessTokenProvider, IAuthDataProvider>();
            // Token refreshing is handled by a fake implementation in every configuration built
            // here.
            container.Register<IRefreshAccessTokenService, FakeRefreshAccessTokenService>(Reuse.Singleton);

            // Two downloader implementations share IDownloader, so consumers must name a key; the
            // platform services and the upload servers below all ask for the chunk downloader.
            container.Register<IDownloader, BasicDownloader>(Reuse.Singleton, serviceKey: (int)DownloaderType.Basic);
            container.Register<IDownloader, ChunkDownloader>(Reuse.Singleton, serviceKey: (int)DownloaderType.Chunk);
            // Each cache picks its CacheConfig by key; without the serviceKey the container could
            // not choose between the two CacheConfig instances registered above.
            container.Register<IDownloadCache, FolderDownloadCache>(
                Reuse.Singleton,
                made: Parameters.Of.Type<CacheConfig>(serviceKey: (int)CacheConfigType.Downloader));

            container.Register<IPackageCache, PackageCache>(
                Reuse.Singleton,
                made: Parameters.Of.Type<CacheConfig>(serviceKey: (int)CacheConfigType.Package));

            container.Register<IDownloadManager, DownloadManager>(Reuse.Singleton);
            // Free space for the downloader is handled by a fake implementation in every
            // configuration built here.
            container.Register<IDownloaderFreeSpaceManager, FakeFreeSpaceManager>(Reuse.Singleton);
            container.Register<IFirmwareSettingsManager, FirmwareSettingsManager>(Reuse.Singleton);
            // Device model queries are answered by the firmware settings manager singleton.
            container.RegisterMapping<IDeviceModelProvider, IFirmwareSettingsManager>();
            container.Register<IEngineSpeedController, EngineSpeedController>(Reuse.Singleton);

            // Both caches are resolved now, which creates their singletons during configuration;
            // they are the same instances that IDownloadCache and IPackageCache return later, and
            // the aggregator is the only ICache in the container.
            var cacheAggregator = new CacheAggregator(new ICache[]
            {
                container.Resolve<IDownloadCache>(),
                container.Resolve<IPackageCache>()
            }); 

            container.UseInstance<ICache>(cacheAggregator);

            container.Register<IPlatformSettingsParser, PlatformSettingsParser>(Reuse.Singleton);
            // The playlist parser's string parameter is the CRM media sub-path from the media
            // library settings.
            container.Register<IPlaylistParser, PlaylistParser>(
                Reuse.Singleton,
                made: Parameters.Of.Type<string>(_ => config.MediaLibrarySettings.CrmMediaSubPath));

            container.Register<IPlatformPlaylistHandler, PlatformPlaylistHandler>(Reuse.Singleton);
            container.Register<IPlatformPackageStrategyRouteBuilder, PlatformPackageStrategyRouteBuilder>(
                Reuse.Singleton,
                made: Parameters.Of.Type<string>(_ => config.PlatformServiceSettings.EndPoint));

            // The terminal is obtained from a static factory rather than a constructor.
            container.Register<ITerminal>(Reuse.Singleton, made: Made.Of(() => TerminalManager.GetTerminal()));
            container.Register<IWpaClient, WpaClient>(Reuse.Singleton);
            // The Wi-Fi system provider depends on the OS and device type; see
            // RegisterWifiSystemProvider.
            RegisterWifiSystemProvider(container, config);
            container.Register<IWifiManager, WifiManager>(Reuse.Singleton);
            // Wi-Fi mode is read from the same WifiManager singleton.
            container.RegisterMapping<IWifiModeProvider, IWifiManager>();

            // This resolves the auth data handler, HTTP client and route builder immediately, so
            // all three and their dependencies must be registered above this line; the resulting
            // factory is stored as a ready delegate instance.
            var downloadPackageStrategyFactory = PlatformPackageStrategy.Factory(
                config.PlatformServiceSettings.EndPoint,
                container.Resolve<IAuthDataHandler>(),
                config.PlatformServiceSettings.ChunkDownloadTimeout,
                container.Resolve<IHttpClient>(),
                container.Resolve<IPlatformPackageStrategyRouteBuilder>());

            container.UseInstance<DownloadPackageStrategyFactory>(downloadPackageStrategyFactory);

            // The HTTP download strategy factory is built eagerly the same way, with the header
            // generator and the literal header name passed through as given.
            var downloadStrategyFactory = HttpDownloadStrategy.Factory(
                container.Resolve<IHttpClient>(),
                config.PlatformServiceSettings.ChunkDownloadTimeout,
                container.Resolve<IHeaderGenerator>(),
                "content-md5");

            container.UseInstance<DownloadStrategyFactory>(downloadStrategyFactory);
            container.Register<IPlatformServiceRequestWrapper, PlatformServiceRequestWrapper>(Reuse.Singleton);
            container.Register<IPackageUpdatesProvider, PackageUpdatesProvider>(Reuse.Singleton);
            // Both platform services get the chunk downloader for their IDownloader parameter; the
            // lambda resolves it by key when the service is created.
            container.Register<IPlatformService, PlatformService.PlatformService>(
                Reuse.Singleton,
                made: Parameters.Of.Type<IDownloader>(_ => container.Resolve<IDownloader>((int)DownloaderType.Chunk))); 

            container.Register<IPlatformDownloadService, PlatformDownloadService>(
                Reuse.Singleton,
                made: Parameters.Of.Type<IDownloader>(_ => container.Resolve<IDownloader>((int)DownloaderType.Chunk)));

            // These mappings make log sending, schedules and response info all resolve to the
            // single PlatformService singleton; IResponseInfoProvider goes through
            // IBasePlatformService, which itself maps to IPlatformService.
            container.RegisterMapping<ILogSendingService, IPlatformService>();
            container.RegisterMapping<IBasePlatformService, IPlatformService>();
            container.RegisterMapping<IScheduleProvider, IPlatformService>();
            container.RegisterMapping<IResponseInfoProvider, IBasePlatformService>();
            // Device id, PIN code and email are read from the shared local config instance, so
            // later writes through IDorreNexLocalConfig are visible to these providers.
            container.RegisterMapping<IDeviceIdProvider, IReadOnlyDorreNexLocalConfig>();
            container.RegisterMapping<Webpage.IPinCodeProvider, IReadOnlyDorreNexLocalConfig>();
            container.RegisterMapping<IEmailProvider, IReadOnlyDorreNexLocalConfig>();
            // Like the local config provider, this gets the local config file path for its string
            // parameters.
            container.Register<ICustomCmsConfigProvider, CustomCmsConfigProvider>(
                Reuse.Singleton,
                made: Parameters.Of.Type<string>(_ => config.LocalConfigPath));

            container.Register<IScheduleRepository, ScheduleRepository>(Reuse.Singleton);
            container.Register<IBoxWallActivator, BoxWallActivator>(Reuse.Singleton);
            container.Register<CacheService>(Reuse.Singleton);
            // The media repositories are created immediately from the configured path and
            // registered as ready instances; any failure to open them happens during
            // configuration.
            var initializer = new MediaRepositoryInitializer(config.MediaInfoRepositoryPath);
            initializer.GetMediaRepositories(config.MediaInfoRepositoryPath, out var mediaImageRepository, out var mediaInfoRepository, out var playlistInfoRepository);
            container.UseInstance<IMediaImageRepository>(mediaImageRepository);
            container.UseInstance<IMediaInfoRepository>(mediaInfoRepository);
            container.UseInstance<IPlaylistInfoRepository>(playlistInfoRepository);

            // The certificate file is loaded now, so an unreadable file throws here; it is
            // registered under the base X509Certificate type, which is the type consumers must
            // request.
            var sslCertificate = new X509Certificate2(config.AppServiceSettings.DataUploadSettings.SslCertificatePath);
            container.UseInstance<X509Certificate>(sslCertificate);
            // The fast playback service's TimeSpan parameter is its update interval from config.
            container.Register<IFastPlaybackService, FastPlaybackService>(
                Reuse.Singleton,
                made: Parameters.Of.Type<TimeSpan>(_ => config.FastPlaybackUpdateInterval));

            container.Register<DbBackupService>(Reuse.Singleton);
            container.Register<IMediaPlayer, MediaLibrary.MediaPlayer>(Reuse.Singleton);
            container.Register<IMediaLibrary, MediaLibrary.MediaLibrary>(Reuse.Singleton);
            container.Register<IExternalMediaHandler, MediaLibrary.ExternalMediaHandler>(Reuse.Singleton);
            container.Register<ILogStorage<IndexedCoreMessage>, MessageLogStorage>(Reuse.Singleton);
            container.Register<ILogStorage<CoreAnalyticReport>, AnalyticReportStorage>(Reuse.Singleton);
            // This service is registered by its concrete type only, with its refresh interval from
            // config.
            container.Register<PlatformRequestInfoService>(
                Reuse.Singleton,
                made: Parameters.Of.Type<TimeSpan>(_ => config.PlatformRequestInfoUpdateInterval));

            container.Register<IHardwareErrorManager, HardwareErrorManager>(Reuse.Singleton);

            // Windows gets its own space cleaner, connection state, package tools and file watcher
            // plus fakes for interface stats and the WPA client; every other OS gets the Linux
            // implementations.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                container.Register<ISpaceCleaner, WindowsSpaceCleaner>(Reuse.Singleton);
                container.Register<IInterfaceStatsProvider, FakeInterfaceStatsProvider>(Reuse.Singleton);
                container.Register<IWpaClient, FakeWpaClient>(Reuse.Singleton);
                container.Register<IConnectionStateService, WindowsConnectionStateService>(Reuse.Singleton);
                container.Register<Webpage.IRsaKeyGenerator, CrossPlatformRsaKeyGenerator>(Reuse.Singleton);
                // The Windows package manager takes the firmware download folder as its string
                // parameter; the Linux one gets no such override.
                container.Register<IPackageManager, WindowsPackageManager>(
                    Reuse.Singleton,
                    made: Parameters.Of.Type<string>(_ => config.FirmwareDownloadSettings.DownloadFolderPath));

                // Both file watchers watch the reset button file path given in config.
                container.Register<IFileWatcher, WindowsFileWatcher>(
                    Reuse.Singleton,
                    made: Parameters.Of.Type<string>(_ => config.ResetButtonFilePath));

                container.Register<IPackageVersionComparator, WindowsPackageComparator>(Reuse.Singleton);
            }
            else
            {
                container.Register<ISpaceCleaner, LinuxSpaceCleaner>(Reuse.Singleton);
                // On Linux, interface statistics get a fixed one-minute TimeSpan instead of a
                // configured value.
                container.Register<IInterfaceStatsProvider, LinuxInterfaceStatsProvider>(
                    Reuse.Singleton,
                    made: Parameters.Of.Type<TimeSpan>(_ => TimeSpan.FromMinutes(1)));

                container.Register<IConnectionStateService, LinuxConnectionStateService>(Reuse.Singleton);
                container.Register<Webpage.IRsaKeyGenerator, LinuxRsaKeyGenerator>(Reuse.Singleton);
                container.Register<IPackageManager, LinuxPackageManager>(Reuse.Singleton);

                // The three intervals are passed as given; the config object is registered as an
                // instance so the Linux file watcher can receive it.
                var fileWatcherConfig = new LinuxFileWatcherConfig(
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromMilliseconds(100),
                    TimeSpan.FromSeconds(10));

                container.UseInstance(fileWatcherConfig);
                container.Register<IFileWatcher, LinuxFileWatcher>(
                    Reuse.Singleton,
                    made: Parameters.Of.Type<string>(_ => config.ResetButtonFilePath));

                container.Register<IPackageVersionComparator, LinuxPackageComparator>(Reuse.Singleton);
            }

            container.Register<IMediaLibrarySpaceCleaner, MediaLibrarySpaceCleaner>(Reuse.Singleton);
            container.Register<IDeviceInfoProvider, DeviceInfoProvider>(Reuse.Singleton);
            // Serial number and activation status are served by the device info provider
            // singleton.
            container.RegisterMapping<ISerialNumberProvider, IDeviceInfoProvider>();
            container.RegisterMapping<IActivationStatusProvider, IDeviceInfoProvider>();
            container.Register<IDeviceTypeProvider, DeviceTypeProvider>(
                Reuse.Singleton,
                made: Parameters.Of.Type<DeviceType>(_ => config.DeviceType));

            container.Register<IBootloaderManager, BootloaderManager>(Reuse.Singleton);
            // Device activation is retried on the interval from config, supplied as its TimeSpan
            // parameter.
            container.Register<IDeviceActivator, DeviceActivator>(
                Reuse.Singleton,
                made: Parameters.Of.Type<TimeSpan>(_ => config.ActivationAttemptInterval));

            // BrowserPlayer gets a fake LED service and none of the reset button, TCP client or IR
            // control registrations; every other device type gets real LEDs and these hardware
            // services.
            if (config.DeviceType == DeviceType.BrowserPlayer)
            {
                container.Register<ILedService, FakeLedService>(Reuse.Singleton);
            }
            else
            {
                // The LED service is built by CreateLedService; the container resolves each Arg.Of
                // parameter and passes it to the factory once, since the registration is a
                // singleton.
                container.Register<ILedService>(
                    Reuse.Singleton,
                    made: Made.Of(() => CreateLedService(
                        Arg.Of<IWifiManager>(),
                        Arg.Of<IWallManager>(),
                        Arg.Of<IPlatformService>(),
                        Arg.Of<IDeviceModeManager>(),
                        Arg.Of<IConnectionStateService>(),
                        Arg.Of<LedServiceConfig>())));

                container.Register<IResetButtonWatcher, ResetButtonWatcher>(Reuse.Singleton);

                // The TCP client is created now with a new JSON processor and the shared
                // TcpClientConfig, and registered under its concrete generic type.
                var tcpClient = new TcpClientEx<byte[]>(new JsonMessageProcessor(), container.Resolve<TcpClientConfig>());

                container.UseInstance(tcpClient);
                container.Register<IIrControlClient, IrControlClient>(Reuse.Singleton);
                container.Register<ResetButtonHandler>(Reuse.Singleton);
            }

            // Online log collection is wired to the static message logger rather than to a
            // container-built logger.
            container.Register<IOnlineLogCollector, OnlineLogCollector>(
                Reuse.Singleton,
                made: Parameters.Of.Type<IMessageLogger>(_ => Logger.MessageLogger));

            // The schedule handler drives power through the schedule facade, while the schedule
            // generator below talks to the wall manager directly; both lambdas resolve by key when
            // the service is created.
            container.Register<IScheduleHandler, ScheduleHandler>(
                Reuse.Singleton,
                made: Parameters.Of.Type<IDevicePowerManager>(_ => container.Resolve<IDevicePowerManager>((int)DevicePowerManagerType.ScheduleFacade)));

            container.Register<IInstallTimeCalculator, InstallTimeCalculator>(Reuse.Singleton);
            container.Register<IPlatformInfoUpdater, PlatformInfoUpdater>(Reuse.Singleton);
            container.Register<IDeviceResetHandler, DeviceResetHandler>(Reuse.Singleton);
            container.Register<PelriVel.PowerManagement.IScheduleGenerator, ScheduleGenerator>(
                Reuse.Singleton,
                made: Parameters.Of.Type<IDevicePowerManager>(_ => container.Resolve<IDevicePowerManager>(serviceKey: (int)DevicePowerManagerType.WallManager)));

            container.Register<IPlatformScheduleSchemeConverter, PlatformScheduleSchemeConverter>(Reuse.Singleton);
            container.Register<Webpage.Schedule.IWebpageScheduleSchemeConverter, WebpageScheduleSchemeConverter>(Reuse.Singleton);
            // The packet validator's int parameter is fixed to 0 here.
            container.Register<IPacketValidator, ArtNet.Crm.PacketValidator>(Reuse.Singleton, made: Parameters.Of.Type<int>(_ => 0));
            container.Register<ICommandFilter, ArtNet.Crm.CommandFilter>(Reuse.Singleton);
            container.Register<ICommandParser, ArtNet.Crm.CommandParser>(Reuse.Singleton);
            container.Register<IArtNetSocket, ArtNetSocket>(Reuse.Singleton);
            container.Register<IArtNetServer, ArtNet.Crm.ArtNetServer>(Reuse.Singleton);
            container.Register<IArtNetServiceController, ArtNet.Crm.ArtNetServiceController>(Reuse.Singleton);
            container.Register<ArtNet.Crm.ArtNetService>(Reuse.Singleton);
            // The device wall activator takes the temporary Wi-Fi config path as its string
            // parameter.
            container.Register<IDeviceWallActivator, DeviceWallActivator>(
                Reuse.Singleton,
                made: Parameters.Of.Type<string>(_ => config.TempWifiConfigPath));

            container.Register<Webpage.IBaseRequestController, BaseRequestController.BaseRequestController>(Reuse.Singleton);
            container.Register<Webpage.IRsaKeyManager, RsaKeyManager>(Reuse.Singleton);
            container.Register<Webpage.IDecryptEngine, RsaCryptoEngine>(Reuse.Singleton);
            container.Register<Webpage.IWebpageTokenRepository, WebpageTokenRepository>(Reuse.Singleton);
            // Webpage auth tokens get a fixed one-minute TimeSpan rather than a value from config.
            container.Register<Webpage.IWebpageAuthTokenHandler, WebpageAuthTokenHandler>(
                Reuse.Singleton,
                made: Parameters.Of.Type<TimeSpan>(_ => TimeSpan.FromMinutes(1)));

            // The lambda resolves the PIN token handler when the provider is created, which works
            // even though the keyed handlers are registered a few lines below.
            container.Register<Webpage.IWebpageTokenProvider, WebpageTokenProvider>(
                Reuse.Singleton,
                made: Parameters.Of.Type<ITokenHandler>(_ => container.Resolve<ITokenHandler>((int)TokenHandlerType.Pin)));

            container.Register<Webpage.IWebpageRequestHandler, WebpageRequestHandler>(Reuse.Singleton);
            container.Register<Webpage.ILoginTimeoutProvider, LoginTimeoutProvider>(Reuse.Singleton);
            container.Register<Webpage.IInfoTableProvider, InfoTableProvider>(Reuse.Singleton);
            container.Register<Webpage.IWebpageLoginLinkProvider, WebpageLoginLinkProvider>(Reuse.Singleton);
            container.Register<Webpage.IWallSyncStatusProvider, WallSyncStatusProvider>(Reuse.Singleton);
            container.Register<Webpage.IWebpageController, WebpageController>(Reuse.Singleton);
            container.Register<Webpage.IWebpageMasterboxController, WebpageMasterboxController>(Reuse.Singleton);
            container.Register<Webpage.IScheduleWebpageController, SettingsWebServer.ScheduleWebpageController>(Reuse.Singleton);
            // Two token handlers share ITokenHandler: App for the app server and upload servers,
            // Pin for the webpage side.
            container.Register<ITokenHandler, AppTokenHandler>(Reuse.Singleton, serviceKey: (int)TokenHandlerType.App);
            container.Register<ITokenHandler, PinCodeHandler>(Reuse.Singleton, serviceKey: (int)TokenHandlerType.Pin);
            // IPinCodeHandler maps onto the Pin-keyed handler, so PIN checks and webpage tokens
            // share one PinCodeHandler instance.
            container.RegisterMapping<Webpage.IPinCodeHandler, ITokenHandler>(registeredServiceKey: (int)TokenHandlerType.Pin);
            // Registered by concrete type first so PackageInstaller and IPackageInstaller return
            // the same instance.
            container.Register<PackageInstaller>(Reuse.Singleton);
            container.RegisterMapping<IPackageInstaller, PackageInstaller>();

            container.Register<SingleApp.IAppServiceController, AppServiceController>(Reuse.Singleton);
            container.Register<SingleApp.IAppServiceControllerProxy, AppServiceControllerProxy>(Reuse.Singleton);
            // Public device info is answered by the same AppServiceController singleton.
            container.RegisterMapping<SingleApp.IDevicePublicInfoProvider, SingleApp.IAppServiceController>();
            // The nested OverrideWith calls combine three parameter rules: the media port for int,
            // the chunk downloader for IDownloader and the App token handler; the server itself is
            // keyed Media so AppService can pick it.
            container.Register<SingleApp.IDataUploadServer, MediaUploadServer>(
                Reuse.Singleton,
                made: Parameters.OverrideWith(
                    Parameters.OverrideWith(
                        Parameters.Of.Type<int>(_ => config.AppServiceSettings.MediaServerPort),
                        Parameters.Of.Type<IDownloader>(serviceKey: (int)DownloaderType.Chunk)),
                    Parameters.Of.Type<ITokenHandler>(serviceKey: (int)TokenHandlerType.App)),
                serviceKey: (int)AppUploadServerType.Media);

            // Same pattern as the media server, plus the package update path for its string
            // parameter; it is keyed Update.
            container.Register<SingleApp.IDataUploadServer, UpdateUploadServer>(
                Reuse.Singleton,
                made: Parameters.OverrideWith(
                    Parameters.OverrideWith(
                        Parameters.OverrideWith(
                            Parameters.Of.Type<int>(_ => config.AppServiceSettings.UpdateServerPort),
                            Parameters.Of.Type<string>(_ => config.AppPackageUpdatePath)),
                        Parameters.Of.Type<IDownloader>(serviceKey: (int)DownloaderType.Chunk)),
                    Parameters.Of.Type<ITokenHandler>(serviceKey: (int)TokenHandlerType.App)),
                serviceKey: (int)AppUploadServerType.Update);

            // The static content handler receives the RSA key directory path for its string
            // parameter.
            container.Register<PelriVel.WebServer.IStaticContentHandler, PelriVel.WebServer.StaticContentHandler>(
                            made: Parameters.Of.Type<string>(_ => config.WebpageSettings.RsaSettings.KeyDirectoryPath),
                            reuse: Reuse.Singleton); 

            // Routes for the app request handler are built from the app service controller proxy
            // when the handler is created, and it authenticates with the App token handler.
            container.Register<PelriVel.WebServer.IWebRequestHandler, SingleApp.AppRequestHandler>(
                Reuse.Singleton,
                made: Parameters.OverrideWith(
                    Parameters.Of.Type<IReadOnlyDictionary<string, PelriVel.WebServer.RouteInfo>>(
                        _ => AppRoutesBuilder.BuildRoutes(container.Resolve<SingleApp.IAppServiceControllerProxy>())),
                    Parameters.Of.Type<ITokenHandler>(serviceKey: (int)TokenHandlerType.App)),
                serviceKey: (int)WebServerType.App);

            container.Register<ILogService, LogService>(
                Reuse.Singleton,
                made: Parameters.Of.Type<TimeSpan>(_ => config.LogStorageSendInterval));

            // Log management is served by the same LogService singleton.
            container.RegisterMapping<ILogManager, ILogService>();

            // Unlike the app routes, the webpage routes are built now, which resolves all three
            // webpage controllers and everything beneath them during configuration.
            var webpageRoutesBuilder = WebpageRoutesBuilder.BuildRoutes(
                container.Resolve<Webpage.IWebpageController>(),
                container.Resolve<Webpage.IWebpageMasterboxController>(),
                container.Resolve<Webpage.IScheduleWebpageController>());

            // The webpage request handler gets the prebuilt routes, the Pin token handler and the
            // auth token lifetime; it shares IWebRequestHandler with the App handler and is told
            // apart by its Webpage key.
            container.Register<PelriVel.WebServer.IWebRequestHandler, SettingsWebServer.WebpageRequestHandler>(
                Reuse.Singleton,
                made: Parameters.OverrideWith(
                    Parameters.Of.Type<IReadOnlyDictionary<string, PelriVel.WebServer.RouteInfo>>(_ => webpageRoutesBuilder),
                    Parameters.OverrideWith(
                        Parameters.Of.Type<ITokenHandler>(serviceKey: (int)TokenHandlerType.Pin),
                        Parameters.Of.Type<TimeSpan>(_ => config.WebpageSettings.RequestHandlerSettings.AuthTokenLifetime))),
                serviceKey: (int)WebServerType.Webpage);

            // Two WebServer singletons are registered under one interface: App listens on the app
            // service endpoint with the App handler, Webpage on the webpage URI with the Webpage
            // handler.
            container.Register<PelriVel.WebServer.IWebServer, PelriVel.WebServer.WebServer>(
                Reuse.Singleton,
                made: Parameters.OverrideWith(
                    Parameters.Of.Type<string>(_ => config.AppServiceSettings.EndPoint),
                    Parameters.Of.Type<PelriVel.WebServer.IWebRequestHandler>(serviceKey: (int)WebServerType.App)),
                serviceKey: (int)WebServerType.App);

            container.Register<PelriVel.WebServer.IWebServer, PelriVel.WebServer.WebServer>(
                Reuse.Singleton,
                made: Parameters.OverrideWith(
                    Parameters.Of.Type<string>(_ => config.WebpageSettings.Uri),
                    Parameters.Of.Type<PelriVel.WebServer.IWebRequestHandler>(serviceKey: (int)WebServerType.Webpage)),
                serviceKey: (int)WebServerType.Webpage);

            // The constructor expression picks the App web server and the Media and Update upload
            // servers by key, since each has more than one registration under its type.
            container.Register<SingleApp.IAppService, SingleAppService.AppService>(
                Reuse.Singleton,
                made: Made.Of(() => new SingleAppService.AppService(
                    Arg.Of<PelriVel.WebServer.IWebServer>((int)WebServerType.App),
                    Arg.Of<SingleApp.IDataUploadServer>((int)AppUploadServerType.Media),
                    Arg.Of<SingleApp.IDataUploadServer>((int)AppUploadServerType.Update))));
            container.Register<IMediaDownloader, MediaDownloader>(Reuse.Singleton);
            // The media download service runs on the media request interval from config.
            container.Register<MediaDownloadService>(
                Reuse.Singleton,
                made: Parameters.Of.Type<TimeSpan>(_ => config.MediaRequestInterval));

            container.Register<SingleAppService.UdpBroadcastService>(Reuse.Singleton);
            container.Register<UpdateNetworksService>(Reuse.Singleton);
            container.Register<ISshTunnelHandler, SshTunnelHandler>(Reuse.Singleton);
            container.Register<SettingsService>(
                Reuse.Singleton,
                made: Parameters.Of.Type<TimeSpan>(_ => config.SettingsRequestInterval));

            container.Register<PlatformInfoUpdateService>(
                Reuse.Singleton,
                made: Parameters.Of.Type<TimeSpan>(_ => config.PlatformInfoUpdateInterval));

            container.Register<IPackageDownloader, PackageDownloader>(Reuse.Singleton);
            // The Wi-Fi log cleanup service gets a fixed one-hour TimeSpan.
            container.Register<DeleteWifiLogService>(
                Reuse.Singleton,
                made: Parameters.Of.Type<TimeSpan>(_ => TimeSpan.FromHours(1)));

            container.Register<PackageUpdateService>(Reuse.Singleton);
            // Update status is read from the same PackageUpdateService instance.
            container.RegisterMapping<IUpdateStatusProvider, PackageUpdateService>();
            container.Register<FirmwareDownloader>(Reuse.Singleton);
            container.Register<Services.IInitManager, Services.InitManager>(Reuse.Singleton);
            container.Register<PlatformScheduleService>(
                Reuse.Singleton,
                made: Parameters.Of.Type<TimeSpan>(_ => config.UpdateScheduleInterval));

            // The stream downloader gets the temporary download folder and is told to clean all
            // media, through two combined parameter rules.
            container.Register<SingleApp.IStreamDownloader, StreamDownloader>(
                Reuse.Singleton,
                made: Parameters.OverrideWith(
                    Parameters.Of.Type<string>(_ => config.DownloadManagerSettings.TempDownloadFolderPath),
                    Parameters.Of.Type<MediaLibraryCleanOption>(_ => MediaLibraryCleanOption.AllMedia)));
        }  

        private static MessageManager GetMessageManager(string path)
        {
            // The YAML file at the given path is deserialized straight into a MessageManager.
            return Utils.LoadYamlFile<MessageManager>(path);
        }

        /// <summary>
        /// Windows and WSL both get the Windows provider, configured with the platform URL; on
        /// other systems BrowserPlayer gets the plain Linux provider and every other device type
        /// gets the box variant.
        /// </summary>
        private static void RegisterWifiSystemProvider(IContainer container, DorreNexConfig config)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT || Utilities.IsRunningOnWsl())
            {
                container.Register<IWifiSystemProvider, WifiWindowsProvider>(
                    Reuse.Singleton,
                    made: Parameters.Of.Type<string>(
                        _ => config.WifiManagerSettings.PlatformUrl));
            }
            else
            {
                if (config.DeviceType == DeviceType.BrowserPlayer)
                {
                    container.Register<IWifiSystemProvider, WifiLinuxProvider>(Reuse.Singleton);
                }
                else
                {
                    container.Register<IWifiSystemProvider, BoxWifiLinuxProvider>(Reuse.Singleton);
                }
            }
        }

        /// <summary>
        /// Builds four LEDs for network, internet, platform and wall error, each driven through its
        /// own configured file but sharing the same pulse on and off intervals, then passes them
        /// with the injected services into LedService.
        /// </summary>
        private static LedService CreateLedService(IWifiManager wifiManager,
                                                   IWallManager wallManager,
                                                   IPlatformService platformService,
                                                   IDeviceModeManager deviceModeManager,
                                                   IConnectionStateService connectionStateService,
                                                   LedServiceConfig config)
        {
            var network = new Led(
                config.NetworkLedFilename,
                config.LedPulseOnInterval,
                config.LedPulseOffInterval);

            var internet = new Led(
                config.InternetLedFilename,
                config.LedPulseOnInterval,
                config.LedPulseOffInterval);

            var platform = new Led(
                config.PlatformLedFilename,
                config.LedPulseOnInterval,
                config.LedPulseOffInterval);

            var wallError = new Led(
                config.ErrorLedFilename,
                config.LedPulseOnInterval,
                config.LedPulseOffInterval);

            return new LedService(
                network,
                internet,
                platform,
                wallError,
                wifiManager,
                wallManager,
                platformService,
                deviceModeManager,
                connectionStateService,
                config);
        }

        /// <summary>
        /// With no explicit values these keys are 0 and 1; they are used only under
        /// IDevicePowerManager, so they never meet the other enums' keys.
        /// </summary>
        public enum DevicePowerManagerType
        {
            WallManager,
            ScheduleFacade
        }

        /// <summary>
        /// The remaining enums supply int service keys in separate ranges, and every registration
        /// and resolve of a keyed service uses these values.
        /// </summary>
        public enum DownloaderType
        {
            Basic = 100,
            Chunk = 101
        }

        public enum CacheConfigType
        {
            Downloader = 200,
            Package = 201
        }

        public enum TokenHandlerType
        {
            App = 300,
            Pin = 301
        }

        public enum WebServerType
        {
            App = 500,
            Webpage = 501
        }

        public enum AppUploadServerType
        {
            Media = 400,
            Update = 401
        }
    }
}
