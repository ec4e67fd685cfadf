/*
 * Device-side operations behind the app interface, extending IDevicePublicInfoProvider so one
 * object also supplies public device info. Most commands return WebResponse, either directly or
 * through a Task, while most reads return plain values synchronously. Every
 * IAppServiceControllerProxy member has a same-named member here, with GetDevicePublicInfo coming
 * through the base interface. SetLogCollectorQueueSize is the only member without a proxy
 * counterpart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PelriVel.CustomCms;
using PelriVel.Webpage;
using PelriVel.Wifi;
using PelriVel.WebServer;

namespace PelriVel.SingleApp
{
    public interface IAppServiceController : IDevicePublicInfoProvider
    {
        Task<WebResponse> ApplyPlayerCommand(ApplyPlayerCmdRequest request);

        Task<WebResponse> PlayMedia(PlayMediaRequest request);
        Task<WebResponse> PlayPlaylist(PlayPlaylistRequest request);
        Task<WebResponse> RestorePreviousPlaylist(DateTimeOffset? time = null);
        /// <summary>
        /// The extendedPlayingEntity flag has no counterpart on IAppClient.GetPlayingEntity.
        /// </summary>
        Task<PlayingEntity> GetPlayingEntity(bool extendedPlayingEntity);
        PlaybackRepeatStatus GetPlaybackRepeatStatus();
        FastPlaybackStatus GetFastPlaybackStatus();
        IDeviceInfo GetDeviceInfo();
        PlayerModeResponse GetPlayerMode();

        VolumeMessage GetVolume();

        Task<WebResponse> SetVolume(int volume);
        Task<WebResponse> SetBrightness(int value);

        /// <summary>
        /// Unlike most setters here, this one is synchronous.
        /// </summary>
        WebResponse SetWifiMode(WifiMode mode);

        /// <summary>
        /// Request metadata and the content stream are passed as separate arguments.
        /// </summary>
        Task<WebResponse> UploadMedia(AddMediaRequest request, Stream contentStream);

        /// <summary>
        /// Deletion calls return IList&lt;string&gt; synchronously, while the client receives a
        /// List&lt;string&gt; wrapped in an HttpResponse.
        /// </summary>
        IList<string> DeletePlaylists(IEnumerable<string> idList);
        IList<string> DeleteMedia(IEnumerable<string> idList);
        void UploadPlaylist(SingleAppPlaylist singleAppPlaylist);

        IList<SingleAppPlaylist> GetPlaylists();
        IList<MediaInfo> GetMedia(IEnumerable<string> idList = null);

        IList<AppNetworkConfig> GetKnownNetworks();

        IList<MediaImage> GetMediaImages(IEnumerable<string> idList);
        void AddMediaImage(MediaImage preview);
        Task<WebResponse> EraseUserContent(EraseUserContentRequest request);

        IList<string> GetLogArchiveIdentifiers();
        IList<string> GetAnalyticArchiveIdentifiers();
        /// <summary>
        /// Returns a Stream, whereas the client receives archives as byte arrays.
        /// </summary>
        Stream GetLogArchive(string id);
        Stream GetAnalyticArchive(string id);
        IList<string> DeleteLogArchives(IEnumerable<string> identifiers);
        IList<string> DeleteAnalyticArchives(IEnumerable<string> identifiers);

        PinCodeResponse GetPinCode();

        Task<WebResponse> SetDevicePower(PowerRequest request);
        Task<WebResponse> SetEnginePower(PowerRequest request);

        AppWallStatus GetWallStatus();
        WallConfiguration GetWallConfiguration();

        WebResponse ActivateWall(ActivationRequest request);
        Task<WebResponse> SetWallConfiguration(WallConfiguration configuration);
        /// <summary>
        /// Neither the client nor the proxy has a member of this name. The client's GetOnlineLogs
        /// carries its own optional queueSize instead.
        /// </summary>
        void SetLogCollectorQueueSize(int size);

        Task<WebResponse> SetMode(DeviceMode mode);

        /// <summary>
        /// Takes only the start time, unlike the client's version, which adds a queue size and a
        /// token.
        /// </summary>
        OnlineLogsArchive GetOnlineLogs(DateTimeOffset startTime);
        SoftwareUpdateStatusResponse GetSoftwareUpdateStatus(SoftwareUpdateStatusRequest request);
        WebResponse SetLicense(SetLicenseRequest request);

        WebResponse TogglePlaybackRepeat(bool isActive);

        Task<PlaybackTimeResponse> GetPlaybackTime();
        WebResponse SeekPlayback(SeekPlaybackRequest request);

        WebResponse SetFastPlaybackMode(FastPlaybackRequest request);

        ActivationResponse GetLastActivationResult();

        WebResponse UpdateMediaAdditionalInfo(string id, string additionalInfo);

        DiagnosticScreenStatus GetDiagnosticScreenStatus();

        /// <summary>
        /// Serial numbers default to null. IBaseRequestController declares the same parameters but
        /// returns HttpStatusCode.
        /// </summary>
        WebResponse RotateScreen(int angleSign, IEnumerable<string> deviceSerialNumbers = null);

        Task<WebResponse> SetDiagnosticScreenActive(bool isActive, IEnumerable<string> deviceSerialNumbers = null);
        Task<ActivationResponse> ActivateDevice(string email);

        /// <summary>
        /// The signature matches IBaseRequestController.AddNetwork, including the default
        /// EapMethodOptions, and returns an AddNetworkResult rather than a WebResponse.
        /// </summary>
        AddNetworkResult AddNetwork(string ssid, WifiSecurityType security, string password, bool hidden,
            EapMethodOptions eapOptions = default);

        WebResponse RemoveNetwork(string networkName);

        Task<WebResponse> SetColorSettings(ColorSettings colorSettings);

        CustomCmsClientLocalConfig GetCustomCmsSettings();
        WebResponse SetCustomCmsSettings(CustomCmsClientLocalConfig config);

        Task<WebResponse> SetEngineSpeed(int speed);

        WebmanagerAuthTokenResponse GenerateWebmanagerAuthToken();
    }
}
