using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Box;
using PelriVel.CustomCms;
using PelriVel.SingleApp;
using PelriVel.Webpage;
using PelriVel.WebServer;
using PelriVel.Wifi;
using WebRequest = PelriVel.WebServer.WebRequest;
using WebResponse = PelriVel.WebServer.WebResponse;

namespace SingleAppService
{
    /// <summary>
    /// Serves the app API: each call is handed to the media library, player, wall, Wi-Fi, logs or
    /// settings it concerns, and to the base request controller where that already holds the logic.
    /// </summary>
    public class AppServiceController : IAppServiceController
    {
        public IMediaLibrary MediaLibrary { get; }

        public IMediaPlayer MediaPlayer { get; }

        public IWallManager WallManager { get; }

        public IWifiManager WifiManager { get; }

        public ILogManager LogManager { get; }

        public IOnlineLogCollector OnlineLogCollector { get; }

        public IColorSettingsManager ColorSettingsManager { get; }

        public IEngineSpeedController EngineSpeedController { get; }

        public IDeviceModeManager DeviceModeManager { get; }

        public IDeviceResetHandler DeviceResetHandler { get; }

        public IDeviceInfoProvider DeviceInfoProvider { get; }

        public IDeviceTypeProvider DeviceTypeProvider { get; }

        public IUpdateStatusProvider UpdateStatusProvider { get; }

        public IConnectionStateService ConnectionStateService { get; }

        public IPackageInstaller PackageInstaller { get; }

        public IStreamDownloader StreamDownloader { get; }

        public IExternalMediaHandler ExternalMediaHandler { get; }

        public ICustomCmsConfigProvider CustomCmsConfigProvider { get; }

        public IBoxWallActivator BoxWallActivator { get; }

        public IWebpageAuthTokenHandler WebpageAuthTokenHandler { get; }

        public IPinCodeProvider PinCodeProvider { get; }

        public IBaseRequestController BaseRequestController { get; }

        public AppServiceController(
            IMediaLibrary mediaLibrary,
            IMediaPlayer mediaPlayer,
            IWallManager wallManager,
            IWifiManager wifiManager,
            ILogManager logManager,
            IOnlineLogCollector onlineLogCollector,
            IColorSettingsManager colorSettingsManager,
            IEngineSpeedController engineSpeedController,
            IDeviceModeManager deviceModeManager,
            IDeviceResetHandler deviceResetHandler,
            IDeviceInfoProvider deviceInfoProvider,
            IDeviceTypeProvider deviceTypeProvider,
            IUpdateStatusProvider updateStatusProvider,
            IConnectionStateService connectionStateService,
            IPackageInstaller packageInstaller,
            IStreamDownloader streamDownloader,
            IExternalMediaHandler externalMediaHandler,
            ICustomCmsConfigProvider customCmsConfigProvider,
            IBoxWallActivator boxWallActivator,
            IWebpageAuthTokenHandler webpageAuthTokenHandler,
            IPinCodeProvider pinCodeProvider,
            IBaseRequestController baseRequestController)
        {
            MediaLibrary = mediaLibrary;
            MediaPlayer = mediaPlayer;
            WallManager = wallManager;
            WifiManager = wifiManager;
            LogManager = logManager;
            OnlineLogCollector = onlineLogCollector;
            ColorSettingsManager = colorSettingsManager;
            EngineSpeedController = engineSpeedController;
            DeviceModeManager = deviceModeManager;
            DeviceResetHandler = deviceResetHandler;
            DeviceInfoProvider = deviceInfoProvider;
            DeviceTypeProvider = deviceTypeProvider;
            UpdateStatusProvider = updateStatusProvider;
            ConnectionStateService = connectionStateService;
            PackageInstaller = packageInstaller;
            StreamDownloader = streamDownloader;
            ExternalMediaHandler = externalMediaHandler;
            CustomCmsConfigProvider = customCmsConfigProvider;
            BoxWallActivator = boxWallActivator;
            WebpageAuthTokenHandler = webpageAuthTokenHandler;
            PinCodeProvider = pinCodeProvider;
            BaseRequestController = baseRequestController;
        }

        #region Device info

        public async Task<DevicePublicInfo> GetDevicePublicInfo()
        {
            // Only the Ok status counts as activated. Internet access is read from the cached
            // connection state, so no network check runs here.
            bool isActivated = DeviceInfoProvider.GetActivationStatus() == DeviceActivationStatus.Ok;
            bool hasInternetConnection = ConnectionStateService.CachedConnectionState == NetworkConnectionState.Ok;
            return new DevicePublicInfo(
                DeviceInfoProvider.SerialNumber,
                DeviceInfoProvider.DeviceId,
                isActivated,
                hasInternetConnection,
                DeviceInfoProvider.CrmPackageVersion,
                "",
                DeviceTypeProvider.DeviceType,
                UpdateStatusProvider.UpdateStatus);
        }

        public IDeviceInfo GetDeviceInfo() => DeviceInfoProvider.GetDeviceInfo();

        public PinCodeResponse GetPinCode() => new PinCodeResponse(PinCodeProvider.WebpageCode);

        public WebmanagerAuthTokenResponse GenerateWebmanagerAuthToken() =>
            new WebmanagerAuthTokenResponse(WebpageAuthTokenHandler.GenerateToken());

        public SoftwareUpdateStatusResponse GetSoftwareUpdateStatus(SoftwareUpdateStatusRequest request)
        {
            // The expected install time covers only the packages the analysis marked for install,
            // not every package in the request.
            var report = PackageInstaller.AnalyzePackagesToUpdate(request.Packages);
            var expectedInstallTime = PackageInstaller.GetExpectedInstallTime(report.PackagesToInstall.Select(p => p.Name));
            return new SoftwareUpdateStatusResponse(report.PackagesToInstall, expectedInstallTime);
        }

        /// <summary>
        /// Licences come to the device only from the platform, so the app is refused here.
        /// </summary>
        public WebResponse SetLicense(SetLicenseRequest request) => HttpStatusCode.Forbidden;

        public Task<ActivationResponse> ActivateDevice(string email) => BaseRequestController.ActivateDevice(email);

        public ActivationResponse GetLastActivationResult() => BaseRequestController.LastActivationResponse;

        public Task<WebResponse> SetMode(DeviceMode mode) =>
            WebServerUtils.CoreCmdResultToWebResponse(DeviceModeManager.SetDeviceMode(mode));

        public Task<WebResponse> EraseUserContent(EraseUserContentRequest request)
        {
            // When the request or its list is null, the serial numbers come from the cached wall
            // configuration. With no cached status, null is passed on.
            var deviceSerialNumbers = request?.DeviceSerialNumbers ?? WallManager.CachedWallStatus?.WallConfig?.DeviceSerialNumbers;
            return WebServerUtils.ResultToWebResponse(DeviceResetHandler.EraseContent(deviceSerialNumbers));
        }

        #endregion

        #region Player

        public Task<WebResponse> ApplyPlayerCommand(ApplyPlayerCmdRequest request)
        {
            // The app's command code is mapped to a player command before it is sent.
            var command = PlayerCommand.FromSingleAppPlayerCmdCode(request.Cmd);
            return WebServerUtils.ResultToWebResponse(MediaPlayer.SendPlayerCommand(command, request.Time, request.DeviceSerialNumbers));
        }

        public Task<WebResponse> PlayMedia(PlayMediaRequest request)
        {
            var mediaItem = MediaLibrary.GetMediaItem(request.Id);
            // An unknown id fails as InvalidArgument without calling the player, so the failure is
            // wrapped in an already completed task.
            if (mediaItem == null)
            {
                return Task.FromResult(WebServerUtils.ResultToWebResponse(Result.Fail(ApiErrors.InvalidArgument, "Can't find media with id: " + request.Id)));
            }

            return WebServerUtils.ResultToWebResponse(MediaPlayer.PlayMedia(mediaItem, request.PlayOnce, request.Time));
        }

        public Task<WebResponse> PlayPlaylist(PlayPlaylistRequest request)
        {
            var playlist = MediaLibrary.GetPlaylist(request.Id);
            if (playlist == null)
            {
                return Task.FromResult(WebServerUtils.ResultToWebResponse(Result.Fail(ApiErrors.InvalidArgument, "Can't find playlist with id: " + request.Id)));
            }

            return WebServerUtils.ResultToWebResponse(MediaPlayer.PlayPlaylist(playlist, request.Index, request.Time, request.DeviceSerialNumbers));
        }

        public async Task<WebResponse> RestorePreviousPlaylist(DateTimeOffset? time = null)
        {
            await MediaLibrary.RestorePreviousPlaylist(time).ConfigureAwait(false);
            return HttpStatusCode.OK;
        }

        public async Task<PlayingEntity> GetPlayingEntity(bool extendedPlayingEntity)
        {
            // The extended entity is fetched only on request; otherwise the plain one is returned.
            if (extendedPlayingEntity)
            {
                return await MediaLibrary.GetExtendedPlayingEntity().ConfigureAwait(false);
            }

            return await MediaLibrary.GetPlayingEntity().ConfigureAwait(false);
        }

        public PlaybackRepeatStatus GetPlaybackRepeatStatus() => new PlaybackRepeatStatus(MediaPlayer.IsPlaybackRepeatActive);

        public WebResponse TogglePlaybackRepeat(bool isActive)
        {
            MediaPlayer.TogglePlaybackRepeat(isActive);
            return HttpStatusCode.OK;
        }

        public FastPlaybackStatus GetFastPlaybackStatus() => new FastPlaybackStatus(MediaPlayer.IsFastPlaybackActive);

        public WebResponse SetFastPlaybackMode(FastPlaybackRequest request)
        {
            // The request gives the step in seconds.
            MediaPlayer.SetFastPlaybackMode(request.Enabled, TimeSpan.FromSeconds(request.Step));
            return HttpStatusCode.OK;
        }

        public PlayerModeResponse GetPlayerMode() => new PlayerModeResponse(MediaPlayer.PlayerMode);

        public async Task<PlaybackTimeResponse> GetPlaybackTime()
        {
            var playbackTime = await MediaPlayer.GetMediaPlaybackTime().ConfigureAwait(false);
            // The cast drops the fraction, so 12.9 seconds is reported as 12.
            return new PlaybackTimeResponse((int)playbackTime.TotalSeconds);
        }

        public WebResponse SeekPlayback(SeekPlaybackRequest request)
        {
            // The request gives the position in seconds.
            MediaPlayer.Seek(TimeSpan.FromSeconds(request.Position), request.Time);
            return HttpStatusCode.OK;
        }

        public VolumeMessage GetVolume() => new VolumeMessage(MediaPlayer.Volume);

        public Task<WebResponse> SetVolume(int volume) => WebServerUtils.ResultToWebResponse(MediaPlayer.SetVolume(volume));

        public Task<WebResponse> SetBrightness(int value) =>
            WebServerUtils.CoreCmdResultToWebResponse(ColorSettingsManager.SetBrightness(value));

        public Task<WebResponse> SetColorSettings(ColorSettings colorSettings) =>
            WebServerUtils.CoreCmdResultToWebResponse(ColorSettingsManager.SetColorSettings(colorSettings));

        public Task<WebResponse> SetEngineSpeed(int speed) =>
            WebServerUtils.CoreCmdResultToWebResponse(EngineSpeedController.SetUserEngineSpeed(speed));

        public DiagnosticScreenStatus GetDiagnosticScreenStatus() => new DiagnosticScreenStatus(BaseRequestController.IsDiagnosticScreenActive);

        public async Task<WebResponse> SetDiagnosticScreenActive(bool isActive, IEnumerable<string> deviceSerialNumbers = null) =>
            await BaseRequestController.SetDiagnosticScreenActive(isActive, deviceSerialNumbers).ConfigureAwait(false);

        public WebResponse RotateScreen(int angleSign, IEnumerable<string> deviceSerialNumbers = null) =>
            BaseRequestController.RotateScreen(angleSign, deviceSerialNumbers);

        #endregion

        #region Media and playlists

        public IList<MediaInfo> GetMedia(IEnumerable<string> idList = null)
        {
            // A null list returns all media. Ids with no matching item are left out of the result
            // without an error.
            var media = idList == null ? MediaLibrary.Media : MediaLibrary.Media.Where(m => idList.Contains(m.Id));
            return media.Select(m => m.GetInfo()).ToList();
        }

        /// <summary>
        /// The stream is saved to the media path of the id, checked against the hash when one is
        /// given, and then added to the library.
        /// </summary>
        public async Task<WebResponse> UploadMedia(AddMediaRequest request, Stream contentStream)
        {
            var mediaPath = ExternalMediaHandler.GetMediaPath(request.Id);
            // The download runs before the add. If it throws, the media is never added to the
            // library.
            await StreamDownloader.Download(contentStream, mediaPath, request.Hash).ConfigureAwait(false);
            var addMediaArgs = new AddMediaItemArgs(mediaPath, request.Id, request.Name, request.Hash);
            var result = await ExternalMediaHandler.AddMedia(addMediaArgs).ConfigureAwait(false);
            // The response reflects only the decryption result of the add.
            return WebServerUtils.ResultToWebResponse(result.DecryptionResult);
        }

        public IList<string> DeleteMedia(IEnumerable<string> idList)
        {
            // Unknown ids are dropped, and the ids returned are only those of items passed to
            // Delete. The call blocks until the delete finishes.
            var mediaItems = idList.Select(MediaLibrary.GetMediaItem).Where(m => m != null).ToList();
            MediaLibrary.Delete(mediaItems).GetAwaiter().GetResult();
            return mediaItems.Select(m => m.Id).ToList();
        }

        public WebResponse UpdateMediaAdditionalInfo(string id, string additionalInfo)
        {
            var mediaItem = MediaLibrary.GetMediaItem(id);
            if (mediaItem == null)
            {
                // An unknown id here gives BadRequest, unlike play requests, which give
                // InvalidArgument.
                return HttpStatusCode.BadRequest;
            }

            MediaLibrary.UpdateAdditionalInfo(mediaItem, additionalInfo);
            return HttpStatusCode.OK;
        }

        public IList<MediaImage> GetMediaImages(IEnumerable<string> idList)
        {
            var repository = MediaLibrary.MediaImageRepository;
            // A null list returns every image. Ids with no image are left out.
            if (idList == null)
            {
                return repository.GetAll().ToList();
            }

            return idList.Select(repository.Get).Where(i => i != null).ToList();
        }

        public void AddMediaImage(MediaImage preview) => MediaLibrary.MediaImageRepository.Add(preview);

        public IList<SingleAppPlaylist> GetPlaylists()
        {
            // Only user playlists are listed, as decided by their path.
            return MediaLibrary.Playlists
                .Where(p => MediaLibrary.IsUserPlaylist(p.Info.Path))
                .Select(p => SingleAppUtils.ToSingleAppPlaylist(p.Info.Name, p.Info.Id, p.Playlist, MediaLibrary))
                .ToList();
        }

        public void UploadPlaylist(SingleAppPlaylist singleAppPlaylist)
        {
            var playlist = SingleAppUtils.FromSingleAppPlaylist(singleAppPlaylist, MediaLibrary);
            MediaLibrary.AddPlaylist(singleAppPlaylist.Name, singleAppPlaylist.Id, playlist);
        }

        public IList<string> DeletePlaylists(IEnumerable<string> idList)
        {
            // Unknown ids are dropped, and the ids returned are only those of playlists passed to
            // Delete. The call blocks until the delete finishes.
            var playlists = idList.Select(MediaLibrary.GetPlaylist).Where(p => p != null).ToList();
            MediaLibrary.Delete(playlists).GetAwaiter().GetResult();
            return playlists.Select(p => p.Info.Id).ToList();
        }

        #endregion

        #region Logs

        public IList<string> GetLogArchiveIdentifiers() => LogManager.GetLogArchiveIdentifiers();

        public IList<string> GetAnalyticArchiveIdentifiers() => LogManager.GetAnalyticArchiveIdentifiers();

        /// <summary>
        /// The archive is returned gzip-compressed.
        /// </summary>
        public Stream GetLogArchive(string id) => LogUtils.CreateGZipArchive(LogManager.GetLogArchive(id));

        public Stream GetAnalyticArchive(string id) => LogUtils.CreateGZipArchive(LogManager.GetAnalyticArchive(id));

        /// <summary>
        /// Each identifier's delete runs once, when ToList enumerates the list. The result holds
        /// only identifiers whose delete returned true.
        /// </summary>
        public IList<string> DeleteLogArchives(IEnumerable<string> identifiers) =>
            identifiers.Where(LogManager.DeleteLogArchive).ToList();

        public IList<string> DeleteAnalyticArchives(IEnumerable<string> identifiers) =>
            identifiers.Where(LogManager.DeleteAnalyticArchive).ToList();

        /// <summary>
        /// The size goes to the online log collector as given.
        /// </summary>
        public void SetLogCollectorQueueSize(int size) => OnlineLogCollector.SetQueueSize(size);

        public OnlineLogsArchive GetOnlineLogs(DateTimeOffset startTime) =>
            new OnlineLogsArchive(OnlineLogCollector.GetCrmLogs(startTime), OnlineLogCollector.GetCoreLogs(startTime));

        #endregion

        #region Wi-Fi

        public WebResponse SetWifiMode(WifiMode mode)
        {
            // The mode change may drop the app's own connection, so it is not awaited.
            _ = WifiManager.SetMode(mode);
            return HttpStatusCode.OK;
        }

        public IList<AppNetworkConfig> GetKnownNetworks() =>
            WifiManager.GetKnownUserNetworks().Select(n => new AppNetworkConfig(n.Ssid, n.SecurityType, n.Hidden)).ToList();

        public AddNetworkResult AddNetwork(string ssid, WifiSecurityType security, string password, bool hidden,
            EapMethodOptions eapOptions = default) =>
            BaseRequestController.AddNetwork(ssid, security, password, hidden, eapOptions);

        public WebResponse RemoveNetwork(string networkName) => BaseRequestController.RemoveNetwork(networkName);

        #endregion

        #region Wall

        public AppWallStatus GetWallStatus()
        {
            // With no cached wall status, the device list passed on is null.
            var deviceStatuses = WallManager.CachedWallStatus?.DeviceStatuses
                .Select(WallDeviceStatus.FromWallChildDeviceStatus)
                .ToList();
            return new AppWallStatus(deviceStatuses);
        }

        public WallConfiguration GetWallConfiguration() => WallManager.WallConfig;

        public Task<WebResponse> SetWallConfiguration(WallConfiguration configuration) =>
            WebServerUtils.CoreCmdResultToWebResponse(WallManager.SetWallConfiguration(configuration));

        public WebResponse ActivateWall(ActivationRequest request)
        {
            // Activation runs in the background, as on the settings page.
            _ = Task.Run(() => BoxWallActivator.ActivateWall(request?.Email ?? ""));
            return HttpStatusCode.OK;
        }

        public async Task<WebResponse> SetDevicePower(PowerRequest request)
        {
            // OK is returned once the call completes, whatever the devices did.
            await WallManager.SetDevicePower(request.Power, request.DeviceSerialNumbers).ConfigureAwait(false);
            return HttpStatusCode.OK;
        }

        public async Task<WebResponse> SetEnginePower(PowerRequest request)
        {
            // OK is returned once the call completes, whatever the devices did.
            await WallManager.SetEnginePower(request.Power, request.DeviceSerialNumbers).ConfigureAwait(false);
            return HttpStatusCode.OK;
        }

        #endregion

        #region Custom CMS

        public CustomCmsClientLocalConfig GetCustomCmsSettings() => CustomCmsConfigProvider.CustomCmsConfig;

        /// <summary>
        /// The settings are copied into the config object the custom CMS client already holds, then
        /// saved.
        /// </summary>
        public WebResponse SetCustomCmsSettings(CustomCmsClientLocalConfig config)
        {
            // Only the endpoint, the enabled flag and the request interval are taken from the
            // request; other values in it are ignored. Because the held object is changed in
            // place, its holders see the new values even before Save runs.
            var current = CustomCmsConfigProvider.CustomCmsConfig;
            current.EndPoint = config.EndPoint;
            current.CustomCmsEnabled = config.CustomCmsEnabled;
            current.RequestInterval = config.RequestInterval;
            CustomCmsConfigProvider.Save();
            return HttpStatusCode.OK;
        }

        #endregion
    }
}
