/*
 * Builds one device runtime: it sets process-wide HTTPS and exception hooks, blocks until an
 * access token can be read, lets CompositionRoot register everything in a DryIoc container, and
 * resolves the results into public properties. Initialize registers those objects with the init
 * manager, naming the entities each one depends on, then runs recovery steps. Start launches the
 * services concurrently and handles a one-off CRM update marker. Core events arriving through
 * CoreService are turned into log entries, Wi-Fi and wall actions, cleanup or firmware reloads.
 * The expected call order is constructor, then Initialize, then Start, then Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArtNet.Crm;
using Box;
using PelriVel;
using PelriVel.Box;
using PelriVel.Downloader;
using PelriVel.Platform;
using PelriVel.Services;
using PelriVel.Webpage;
using DryIoc;
using HttpClientWrapper;
using Wifi;
using PlatformService;
using PelriVel.Wifi;
using PelriVel.CustomCms;
using PelriVel.SingleApp;
using PelriVel.WebServer;
using Box.PowerManagement;
using SingleAppService;
using ITimer = PelriVel.ITimer;

namespace DorreNex
{
    /// <summary>
    /// Holds every resolved component for the process lifetime, and routes core events to the
    /// components that act on them.
    /// </summary>
    public sealed class DorreNex : IDisposable
    {
        /// <summary>
        /// Kept only so ClearCrm4Logs can read the log directory path after construction.
        /// </summary>
        private readonly DorreNexConfig _config;

        public IWebServer WebpageService { get; }

        public IWifiManager WifiManager { get; }

        public ICoreService CoreService { get; }

        public ISpaceCleaner SpaceCleaner { get; }

        public IMediaPlayer MediaPlayer { get; }

        public IMediaLibrary MediaLibrary { get; }

        public IDeviceActivator DeviceActivator { get; }

        public IPlatformService PlatformService { get; }

        public IDownloadManager DownloadManager { get; }

        public IAppService SingleAppService { get; }

        public ILicenseManager LicenseManager { get; }

        public IDeviceInfoProvider DeviceInfoProvider { get; }

        public IDeviceTypeProvider DeviceTypeProvider { get; }

        public IOnlineLogCollector OnlineLogCollector { get; }

        public IPackageManager PackageManager { get; }

        public IPinCodeHandler PinCodeHandler { get; }

        public IPlatformInfoUpdater PlatformInfoUpdater { get; }

        public IDeviceModeManager DeviceModeManager { get; }

        public IBoxWallActivator BoxWallActivator { get; }

        public IDeviceWallActivator DeviceWallActivator { get; }

        public IInitManager InitManager { get; }

        public IDeviceResetHandler DeviceResetHandler { get; }

        public ITimer Timer { get; }

        public IFastPlaybackService FastPlaybackService { get; }

        public IWallManager WallManager { get; }

        public IBootloaderManager BootloaderManager { get; }

        public IMessageManager MessageManager { get; }

        public ILedService LedService { get; }

        public ILogService LogService { get; }

        public IConnectionStateService ConnectionStateService { get; }

        public IColorSettingsManager ColorSettingsManager { get; }

        public IFirmwareSettingsManager FirmwareSettingsManager { get; }

        public ICustomCmsClientService CustomCmsClientService { get; }

        public IEngineSpeedController RpmController { get; }

        public IScheduleHandler ScheduleHandler { get; }

        public IMediaLibrarySpaceCleaner MediaLibrarySpaceCleaner { get; }

        public TimeZoneManager TimeZoneManager { get; }

        public CacheService CacheService { get; }

        public ArtNetService ArtNetService { get; }

        public SettingsService SettingsService { get; }

        public PlatformInfoUpdateService PlatformInfoUpdateService { get; }

        public UdpBroadcastService UdpBroadcastService { get; private set; }

        public MediaDownloadService MediaDownloadService { get; }

        public PackageUpdateService PackageUpdateService { get; }

        public UpdateNetworksService UpdateNetworksService { get; }

        public PlatformRequestInfoService PlatformRequestInfoService { get; }

        public DbBackupService DbBackupService { get; }

        public FirmwareDownloader FirmwareDownloader { get; }

        public ResetButtonHandler ResetButtonHandler { get; }

        public PackageInstaller PackageInstaller { get; }

        public DeleteWifiLogService DeleteWifiLogService { get; }

        public PlatformScheduleService PlatformScheduleService { get; }

        /// <summary>
        /// Delegates to the main constructor with the local config loaded from
        /// config.LocalConfigPath.
        /// </summary>
        public DorreNex(DorreNexConfig config)
            : this(config, DorreNexLocalConfig.TryLoadFromFile(config.LocalConfigPath))
        {
        }

        /// <summary>
        /// Reads the whole file and trims surrounding whitespace, so a trailing newline in the
        /// token file is not part of the token. Read errors such as a missing file propagate, and
        /// GetAccessToken relies on that to try its next location.
        /// </summary>
        internal static AccessToken ReadAccessToken(string path) { return new AccessToken(File.ReadAllText(path).Trim()); }

        public DorreNex(DorreNexConfig config, DorreNexLocalConfig localConfig)
        {
            // Subscribed before any service is resolved. An exception raised before LogService is
            // assigned is not logged, because the handler reads LogService through a
            // null-conditional call.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            // A static setting, so it applies to every HTTPS call in the process, not just this
            // instance.
            HttpsManager.TrustExpiredCertificate = config.TrustExpiredCertificate;

            // The CMS host is added to the trusted hosts only when IsEndPointValid returns true,
            // so new Uri never receives an endpoint that this check rejects.
            if (localConfig.CustomCmsConfig.IsEndPointValid())
            {
                HttpsManager.AddTrustedHost(new Uri(localConfig.CustomCmsConfig.EndPoint).Host);
            }
            // This call loops until a token is read, so the constructor does not return while no
            // token file can be read.
            var token = GetAccessToken(config.DeviceTokenPath);
            var container = new DryIoc.Container();
            // All registrations must be in place before the Resolve calls below, and the token is
            // handed to the container here.
            CompositionRoot.ConfigureContainer(container, config, localConfig, token);
            this._config = config;
            CoreService = container.Resolve<ICoreService>();
            this.WallManager = container.Resolve<IWallManager>();
            this.LicenseManager = container.Resolve<ILicenseManager>();
            this.DeviceModeManager = container.Resolve<IDeviceModeManager>();
            Timer = container.Resolve<ITimer>();
            this.CacheService = container.Resolve<CacheService>();
            DownloadManager = container.Resolve<IDownloadManager>();
            PlatformService = container.Resolve<IPlatformService>();
            WifiManager = container.Resolve<IWifiManager>();
            this.BoxWallActivator = container.Resolve<IBoxWallActivator>();
            this.SpaceCleaner = container.Resolve<ISpaceCleaner>();
            this.FastPlaybackService = container.Resolve<IFastPlaybackService>();
            this.MediaPlayer = container.Resolve<IMediaPlayer>();
            MediaLibrary = container.Resolve<IMediaLibrary>();
            PlatformRequestInfoService = container.Resolve<PlatformRequestInfoService>();
            this.PackageManager = container.Resolve<IPackageManager>();
            DeviceInfoProvider = container.Resolve<IDeviceInfoProvider>();
            DeviceTypeProvider = container.Resolve<IDeviceTypeProvider>();
            // Returns null instead of throwing if no ILedService is registered. Only the Box
            // branch of SetupInitManager uses it.
            this.LedService = container.Resolve<ILedService>(IfUnresolved.ReturnDefault);
            this.BootloaderManager = container.Resolve<IBootloaderManager>();
            this.MessageManager = container.Resolve<IMessageManager>();
            PinCodeHandler = container.Resolve<IPinCodeHandler>();
            PlatformInfoUpdater = container.Resolve<IPlatformInfoUpdater>();
            this.DeviceActivator = container.Resolve<IDeviceActivator>();
            this.DeviceResetHandler = container.Resolve<IDeviceResetHandler>();
            this.DeviceWallActivator = container.Resolve<IDeviceWallActivator>();
            // Same as the LED service: this property is null when the handler is not registered.
            ResetButtonHandler = container.Resolve<ResetButtonHandler>(IfUnresolved.ReturnDefault);
            // Resolved by service key: the Webpage enum value cast to int selects this IWebServer
            // registration among possibly several.
            WebpageService = container.Resolve<IWebServer>((int)CompositionRoot.WebServerType.Webpage);
            OnlineLogCollector = container.Resolve<IOnlineLogCollector>();
            this.PackageInstaller = container.Resolve<PackageInstaller>();
            this.DbBackupService = container.Resolve<DbBackupService>();
            this.SingleAppService = container.Resolve<IAppService>();
            this.MediaDownloadService = container.Resolve<MediaDownloadService>();
            this.SettingsService = container.Resolve<SettingsService>();
            this.LogService = container.Resolve<ILogService>();
            UpdateNetworksService = container.Resolve<UpdateNetworksService>();
            PackageUpdateService = container.Resolve<PackageUpdateService>();
            UdpBroadcastService = container.Resolve<UdpBroadcastService>();
            ScheduleHandler = container.Resolve<IScheduleHandler>();
            PlatformScheduleService = container.Resolve<PlatformScheduleService>();
            FirmwareDownloader = container.Resolve<FirmwareDownloader>();
            ArtNetService = container.Resolve<ArtNetService>();
            PlatformInfoUpdateService = container.Resolve<PlatformInfoUpdateService>();
            ConnectionStateService = container.Resolve<IConnectionStateService>();
            DeleteWifiLogService = container.Resolve<DeleteWifiLogService>();
            ColorSettingsManager = container.Resolve<IColorSettingsManager>();
            FirmwareSettingsManager = container.Resolve<IFirmwareSettingsManager>();
            this.CustomCmsClientService = container.Resolve<ICustomCmsClientService>();
            this.InitManager = container.Resolve<IInitManager>();
            this.RpmController = container.Resolve<IEngineSpeedController>();
            this.MediaLibrarySpaceCleaner = container.Resolve<IMediaLibrarySpaceCleaner>();
            this.TimeZoneManager = container.Resolve<TimeZoneManager>();

            // The proxy settings provider is installed only on the HttpClient path. When curl is
            // preferred, no provider is resolved.
            if (!HttpClientManager.IsCurlPreferred)
            {

                var providerInitializer = container.Resolve<IProxySettingsProvider>();

                HttpClientWrapper.HttpClientWrapper.SetProxySettingsProvider(providerInitializer);
            }
        }
        /// <summary>
        /// Exception objects that are not of type Exception are ignored. Otherwise the message and
        /// stack trace are joined with a newline and logged under the UnhandledError code.
        /// </summary>
        void OnUnhandledException(Object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
            {
                var exceptionMessage = Utilities.GetMessage(ex) + "\n" + ex.StackTrace;
                LogService?.Add(Utilities.GetCoreLogMessage(CoreCmdCode.UnhandledError, exceptionMessage));
            }
        }

        private static AccessToken GetAccessToken(string path)
        {
            // Retries forever: first the configured path, then a file named "token" in the current
            // working directory, then a 2-second sleep. With both missing, two errors are logged
            // every two seconds until one becomes readable.
            while (true)
            {
                try
                {
                    return ReadAccessToken(path);
                }
                catch (Exception)
                {
                    Logger.Error("Can't find token at " + path);
                }

                try
                {
                    return ReadAccessToken("token");
                }
                catch (Exception)
                {
                    Logger.Error("Can't find token in the current folder");
                }

                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Runs once, one minute after Initialize starts it. If the core is still disconnected it
        /// logs a warning and a NoCoreConnection entry, and it does not check again.
        /// </summary>
        private async Task CheckCoreConnection()
        {
            await Task.Delay(TimeSpan.FromMinutes(1)).ConfigureAwait(false);

            if (!CoreService.IsCoreConnected)
            {
                Logger.Warn($"Error: no connection to core!");
                LogService.Add(Utilities.GetCoreLogMessage(CoreCmdCode.NoCoreConnection, ""));
            }
        }

        /// <summary>
        /// Each extra argument to Add is an entity already added earlier in this method.
        /// WifiManager comes before CoreService, and CoreService, DeviceModeManager,
        /// TimeZoneManager, ConnectionStateService and WallManager come before the entities that
        /// name them. Reordering these calls can break that.
        /// </summary>
        private void SetupInitManager()
        {
            InitManager.Add(WebpageService);
            InitManager.Add(SingleAppService);
            InitManager.Add(WifiManager);
            InitManager.Add(CoreService, WifiManager);
            InitManager.Add(UdpBroadcastService);
            InitManager.Add(Timer);
            InitManager.Add(PlatformRequestInfoService);
            InitManager.Add(PackageUpdateService);
            InitManager.Add(CacheService);
            InitManager.Add(DbBackupService);
            InitManager.Add(MediaDownloadService);
            InitManager.Add(UpdateNetworksService);
            InitManager.Add(PlatformInfoUpdateService);
            InitManager.Add(ConnectionStateService);
            InitManager.Add(CustomCmsClientService);

            // DeleteWifiLogService is registered on every platform except Windows NT.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                InitManager.Add(DeleteWifiLogService);
            }

            InitManager.Add(MediaPlayer, CoreService);
            InitManager.Add(LicenseManager, CoreService);
            InitManager.Add(DeviceModeManager, CoreService);
            InitManager.Add(ColorSettingsManager, CoreService);
            InitManager.Add(FastPlaybackService, CoreService);
            InitManager.Add(FirmwareSettingsManager, CoreService);
            InitManager.Add(RpmController, CoreService);
            InitManager.Add(TimeZoneManager, CoreService);
            InitManager.Add(ScheduleHandler, DeviceModeManager, TimeZoneManager);
            InitManager.Add(SettingsService, DeviceModeManager);
            InitManager.Add(DeviceInfoProvider, DeviceModeManager);
            InitManager.Add(LogService, ConnectionStateService);

            // Art-Net, wall, LED and platform schedule handling are registered only when the
            // device type is Box. LedService may be null here if it was not resolved.
            if (DeviceTypeProvider.DeviceType == DeviceType.Box)
            {
                InitManager.Add(ArtNetService, CoreService);
                InitManager.Add(WallManager, CoreService);
                InitManager.Add(LedService, WallManager);
                InitManager.Add(PlatformScheduleService, DeviceModeManager, WallManager);
            }
        }

        /// <summary>
        /// The core event handler is attached first, so events raised during initialization are
        /// already handled.
        /// </summary>
        public async Task Initialize()
        {
            CoreService.CoreEvent += OnCoreEvent;

            // Started without awaiting, so the one-minute check runs alongside initialization and
            // its outcome is not observed here.
            Task.Run(CheckCoreConnection);

            SetupInitManager();

            await InitManager.Initialize().ConfigureAwait(false);

            // Both recovery steps run only after every registered entity has finished
            // initializing.
            PackageInstaller.RecoverInstallation();
            DeviceWallActivator.RecoverWifiConfig();
        }

        /// <summary>
        /// Dispatches on the event type. Analytic events log e.Report instead of e.Message, and
        /// event types not listed here are ignored.
        /// </summary>
        private void OnCoreEvent(object sender, CoreEventArgs e)
        {
            if (e.EventType == CoreEventType.Log)
            {
                LogService.Add(e.Message);
            }
            else if (e.EventType == CoreEventType.Analytic)
            {

                LogService.Add(e.Report);
            }
            else if (e.EventType == CoreEventType.FirmwareUpdateError)
            {
                // Runs in the background so the event handler returns at once.
                Task.Run(ReloadFpgaFirmware);
            }
            else if (e.EventType == CoreEventType.SetWifiMode)
            {
                // Only the DisableWifiHost code selects station mode (sink). Any other code selects hotspot mode (source).
                var wifiMode = e.Message.Code == CoreCmdCode.DisableWifiHost ? WifiMode.Station : WifiMode.Hotspot;
                // The returned task is not awaited. SetWifiModeMessage catches and logs its own
                // errors.
                SetWifiModeMessage(wifiMode);
            }
            else if (e.EventType == CoreEventType.CriticalMemoryUsage)
            {
                Logger.Warn($@"Critical memory usage warning");
                // Cleanup runs synchronously on the thread that raised the core event.
                MediaLibrarySpaceCleaner.CleanUp();
            }
            else if (e.EventType == CoreEventType.StartWallActivation)
            {
                // The event carries the wall activation config as JSON in e.Message.Value.
                var message =
                    Utilities.DeserializeJson<WallActivationConfig>(e.Message.Value);
                DeviceWallActivator.Activate(message);
            }
            else if (e.EventType == CoreEventType.SyncNetworks)
            {
                var message =
                    Utilities.DeserializeJson<SyncNetworksMessage>(e.Message.Value);
                SyncNetworks(message);
            }
            else if (e.EventType == CoreEventType.ClearUserContent)
            {
                // EraseContent is called with a null argument.
                DeviceResetHandler.EraseContent(null);
            }
        }

        /// <summary>
        /// Starts every entity held by InitManager that implements IService, except
        /// FastPlaybackService, all at once. WhenAll waits for all of them, and if any fail it
        /// rethrows after the rest finish, so the steps below are skipped.
        /// </summary>
        public async Task Start()
        {
            var services = InitManager.Entities.OfType<IService>().Where(s => s != FastPlaybackService);
            await Task.WhenAll(services.Select(s => s.Start())).ConfigureAwait(false);

            // Runs after the services have started, so LogService is already running when the
            // installed-packages log is added.
            OnCrmUpdate();

            // Media library cleanup is started in the background and not awaited.
            Task.Run(() => MediaLibrarySpaceCleaner.CleanUp());
        }

        /// <summary>
        /// Replaces the stored Wi-Fi networks with the list sent by the box. A waiting screen is
        /// shown first, and the success media plays only after the config is saved.
        /// </summary>
        private void SyncNetworks(SyncNetworksMessage message)
        {
            var networks = message.Networks;


            Logger.Info($@"Sync {networks.Count} networks from box");

            MediaPlayer.PlayServiceMedia(CoreServiceMediaType.WaitingScreen, WaitMediaKind.Default);
            WifiManager.Config.Clear(true);

            // A network that fails to convert or add is logged and skipped. For example, with 3
            // networks of which one is malformed, 2 are saved and the success media still plays.
            foreach (var coreNetwork in networks)
            {
                try
                {
                    var network = coreNetwork.ToNetworkConfig();

                    WifiManager.Config.Add(network);
                }
                catch (Exception ex)
                {
                    Logger.Warn($@"Can't parse network from box: {Utilities.GetMessage(ex)}");
                }
            }

            // Unlike the per-network steps, exceptions from Clear, SaveNetworkConfig or
            // PlayServiceMedia are not caught here.
            WifiManager.SaveNetworkConfig();
            MediaPlayer.PlayServiceMedia(CoreServiceMediaType.Success, SuccessMediaKind.NetworkSync);
        }

        /// <summary>
        /// Runs only if a marker file named crm-updated-flag exists in the working directory. The
        /// file is deleted only after both steps succeed, so if CreateInstalledPackagesLog throws,
        /// the marker stays and the work repeats on the next Start. Every error is logged at debug
        /// level.
        /// </summary>
        private void OnCrmUpdate()
        {
            try
            {
                if (!File.Exists("crm-updated-flag"))
                {
                    return;
                }

                Logger.Info("Crm updated: clear crm 4 logs, create installed packages log");
                ClearCrm4Logs();
                CreateInstalledPackagesLog();

                File.Delete("crm-updated-flag");
            }
            catch (Exception e)
            {
                Logger.Debug(e, "On Crm update error");
            }
        }

        /// <summary>
        /// Deletes the whole directory tree recursively. A null or missing path is skipped, and
        /// delete errors are logged rather than thrown, so OnCrmUpdate still goes on.
        /// </summary>
        private void ClearCrm4Logs()
        {
            try
            {
                var crm4LogPath = _config.Selrinex4LogPath;

                if (crm4LogPath != null && Directory.Exists(crm4LogPath))
                {
                    Directory.Delete(crm4LogPath, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Crm 4 log delete error");
            }
        }

        /// <summary>
        /// Collects the installed package list into one log entry tagged "AI" and adds it to the
        /// log service.
        /// </summary>
        private void CreateInstalledPackagesLog()
        {
            var installed = PackageManager.GetInstalledPackages(false).ToList();

            LogService.Add(Utilities.GetPackageInstallLog(installed, "AI"));
        }

        /// <summary>
        /// Catches all exceptions because callers start this method without awaiting it.
        /// </summary>
        private async Task SetWifiModeMessage(WifiMode mode)
        {
            try
            {
                await WifiManager.SetMode(mode).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error("Set Wi-Fi mode error: " + ex.Message);
            }
        }

        /// <summary>
        /// Platform info is updated before the FPGA firmware reload. If the update throws, the
        /// reload does not run.
        /// </summary>
        private async Task ReloadFpgaFirmware()
        {
            await PlatformInfoUpdater.UpdatePlatformInfo().ConfigureAwait(false);
            await FirmwareDownloader.ReloadFpgaFirmware().ConfigureAwait(false);
        }

        /// <summary>
        /// Disposes CoreService, WebpageService and DownloadManager. The other resolved components
        /// and the container are not disposed here.
        /// </summary>
        public void Dispose()
        {
            CoreService.Dispose();
            WebpageService.Dispose();
            DownloadManager.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
