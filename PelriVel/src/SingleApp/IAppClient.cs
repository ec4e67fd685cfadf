/*
 * Client-side contract for controlling one device remotely. Every operation is asynchronous and
 * wraps its outcome in HttpResponse, with a typed payload when the call returns data. It covers
 * media and playlists, playback, volume and display, Wi-Fi networks, video walls, log and
 * analytics archives, power, activation, licensing and custom CMS settings. Several calls take
 * flat argument lists where the matching IAppServiceController members take request objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PelriVel.CustomCms;
using PelriVel.Wifi;

namespace PelriVel.SingleApp
{
    public interface IAppClient
    {
        /// <summary>
        /// The id filter is optional and defaults to null, while the delete calls below require an
        /// id list.
        /// </summary>
        Task<HttpResponse<List<MediaInfo>>> GetMedia(IEnumerable<string> idList = null);
        Task<HttpResponse<List<SingleAppPlaylist>>> GetPlaylists();

        Task<HttpResponse<List<string>>> DeleteMedia(IEnumerable<string> idList);
        Task<HttpResponse<List<string>>> DeletePlaylists(IEnumerable<string> idList);

        /// <summary>
        /// The optional time defaults to null, as on PlayPlaylist, RestorePlaylist, ApplyPlayerCmd
        /// and SeekPlayback. The controller receives this call as one PlayMediaRequest.
        /// </summary>
        Task<HttpResponse> PlayMedia(string id, bool playOnce, DateTimeOffset? time = null);

        /// <summary>
        /// Index defaults to 0 and the serial-number list defaults to null. ApplyPlayerCmd takes
        /// the same optional list.
        /// </summary>
        Task<HttpResponse> PlayPlaylist(string id, int index = 0, DateTimeOffset? time = null, IReadOnlyList<string> deviceSerialNumbers = null);
        Task<HttpResponse> RestorePlaylist(DateTimeOffset? time = null);

        /// <summary>
        /// Returns a string payload, unlike the stream-based HttpMediaUpload overloads, which
        /// return none.
        /// </summary>
        Task<HttpResponse<string>> UploadMedia(MediaUploadArgs args);
        /// <summary>
        /// The two overloads differ only in the hash argument, like IStreamDownloader.Download,
        /// whose hash is optional.
        /// </summary>
        Task<HttpResponse> HttpMediaUpload(string name, string id, Stream dataStream);
        Task<HttpResponse> HttpMediaUpload(string name, string id, string hash, Stream dataStream);
        Task<HttpResponse> UploadPlaylist(SingleAppPlaylist playlist);

        Task<HttpResponse<IDeviceInfo>> GetDeviceInfo();
        Task<HttpResponse<DevicePublicInfo>> GetDevicePublicInfo();

        Task<HttpResponse> ApplyPlayerCmd(SingleAppPlayerCmdCode cmd, DateTimeOffset? time = null, IReadOnlyList<string> deviceSerialNumbers = null);
        Task<HttpResponse<PlayingEntity>> GetPlayingEntity();

        /// <summary>
        /// Returns a bare int, whereas IAppServiceController.GetVolume returns a VolumeMessage.
        /// </summary>
        Task<HttpResponse<int>> GetVolume();
        Task<HttpResponse> SetVolume(int volume);

        Task<HttpResponse> SetWifiMode(WifiMode mode);

        Task<HttpResponse> SetWallConfiguration(WallConfiguration configuration);
        Task<HttpResponse<WallConfiguration>> GetWallConfiguration();
        Task<HttpResponse<AppWallStatus>> GetWallStatus();

        Task<HttpResponse<SoftwareUpdateStatusResponse>> GetSoftwareUpdateStatus(SoftwareUpdateStatusRequest request);
        Task<HttpResponse<List<AppNetworkConfig>>> GetKnownNetworks();
        Task<HttpResponse> AddNetwork(AddNetworkRequest request);
        Task<HttpResponse> RemoveNetwork(RemoveNetworkRequest request);

        Task<HttpResponse> UploadMediaImage(MediaImage preview);
        Task<HttpResponse<List<MediaImage>>> GetMediaImages(IEnumerable<string> idList);

        Task<HttpResponse<List<string>>> GetLogArchiveIdentifiers();
        Task<HttpResponse<List<string>>> GetAnalyticArchiveIdentifiers();
        /// <summary>
        /// Archives arrive here as byte arrays, while the controller's GetLogArchive and
        /// GetAnalyticArchive return Stream.
        /// </summary>
        Task<HttpResponse<byte[]>> GetLogArchive(string id);
        Task<HttpResponse<byte[]>> GetAnalyticArchive(string id);
        /// <summary>
        /// Queue size and token are optional. The controller's GetOnlineLogs takes only the start
        /// time and sets queue size through a separate SetLogCollectorQueueSize.
        /// </summary>
        Task<HttpResponse<OnlineLogsArchive>> GetOnlineLogs(DateTimeOffset startTime, int? queueSize = null, string devToken = null);
        Task<HttpResponse<List<string>>> DeleteLogArchives(IEnumerable<string> identifiers);
        Task<HttpResponse<List<string>>> DeleteAnalyticArchives(IEnumerable<string> identifiers);

        Task<HttpResponse<DiagnosticScreenStatus>> GetDiagnosticScreenStatus();
        Task<HttpResponse> SetDiagnosticScreenActive(bool isActive);

        Task<HttpResponse<PlaybackRepeatStatus>> GetPlaybackRepeatStatus();
        /// <summary>
        /// The controller's member with a bool argument for this is named TogglePlaybackRepeat.
        /// </summary>
        Task<HttpResponse> SetPlaybackRepeat(bool isActive);

        Task<HttpResponse> SetDevicePower(PowerRequest request);
        Task<HttpResponse> SetEnginePower(PowerRequest request);

        Task<HttpResponse<PlaybackTimeResponse>> GetPlaybackTime();
        Task<HttpResponse> SeekPlayback(TimeSpan position, DateTimeOffset? time = null);
        /// <summary>
        /// Unlike the controller's RotateScreen, this takes no device serial numbers.
        /// </summary>
        Task<HttpResponse> RotateScreen(int angleSign);

        Task<HttpResponse> SetMode(DeviceMode mode);

        /// <summary>
        /// The client has three fast-playback calls, while the controller has one
        /// SetFastPlaybackMode taking a FastPlaybackRequest.
        /// </summary>
        Task<HttpResponse> StartFastPlaybackMode(TimeSpan step);
        Task<HttpResponse> StopFastPlaybackMode();
        Task<HttpResponse> SetFastPlaybackMode(bool enabled, TimeSpan step);
        Task<HttpResponse<FastPlaybackStatus>> GetFastPlaybackStatus();

        Task<HttpResponse<PlayerModeResponse>> GetPlayerMode();

        Task<HttpResponse<PinCodeResponse>> GetPinCode();
        Task<HttpResponse> EraseUserContent(EraseUserContentRequest request);

        /// <summary>
        /// Takes only an email, like the controller's ActivateDevice. The controller's ActivateWall
        /// takes an ActivationRequest rather than a string.
        /// </summary>
        Task<HttpResponse> Activate(string email);
        Task<HttpResponse<ActivationResponse>> GetLastActivationResult();

        Task<HttpResponse> ActivateWall(string email);

        Task<HttpResponse> SetLicense(SetLicenseRequest request);
        Task<HttpResponse> SetMediaAdditionalInfo(string mediaId, string additionalInfo);
        Task<HttpResponse> SetBrightness(int volume);

        Task<HttpResponse> SetColorSettings(ColorSettings colorSettings);

        Task<HttpResponse<CustomCmsClientLocalConfig>> GetCustomCmsSettings();
        Task<HttpResponse> SetCustomCmsSettings(CustomCmsClientLocalConfig config);

        Task<HttpResponse> SetEngineSpeed(int engineSpeed);
        Task<HttpResponse<WebmanagerAuthTokenResponse>> GenerateWebmanagerAuthToken();
    }
}
