/*
 * Request-level counterpart of IAppServiceController. Every member takes a raw WebRequest and
 * returns Task<WebResponse>, the same shape as IWebRequestHandler.HandleRequest. The controller's
 * typed arguments, such as PlayMediaRequest or the extendedPlayingEntity flag, do not appear here.
 * The WebRequest is each member's only parameter.
 */
using System.Threading.Tasks;
using PelriVel.WebServer;

namespace PelriVel.SingleApp
{
    public interface IAppServiceControllerProxy
    {
        Task<WebResponse> ApplyPlayerCommand(WebRequest request);
        Task<WebResponse> PlayMedia(WebRequest request);
        Task<WebResponse> PlayPlaylist(WebRequest request);
        Task<WebResponse> RestorePreviousPlaylist(WebRequest request);
        Task<WebResponse> GetPlayingEntity(WebRequest request);
        Task<WebResponse> GetPlaybackRepeatStatus(WebRequest request);
        Task<WebResponse> GetFastPlaybackStatus(WebRequest request);
        Task<WebResponse> GetDeviceInfo(WebRequest request);
        Task<WebResponse> GetPlayerMode(WebRequest request);

        /// <summary>
        /// GetVolume is synchronous on the controller and returns a VolumeMessage, but here it is
        /// asynchronous like every other member.
        /// </summary>
        Task<WebResponse> GetVolume(WebRequest request);
        Task<WebResponse> SetVolume(WebRequest request);
        Task<WebResponse> SetBrightness(WebRequest request);

        Task<WebResponse> SetWifiMode(WebRequest request);

        /// <summary>
        /// There is no separate content-stream argument here, unlike
        /// IAppServiceController.UploadMedia.
        /// </summary>
        Task<WebResponse> UploadMedia(WebRequest request);

        Task<WebResponse> DeletePlaylists(WebRequest request);
        Task<WebResponse> DeleteMedia(WebRequest request);

        Task<WebResponse> UploadPlaylist(WebRequest request);

        Task<WebResponse> GetPlaylists(WebRequest request);
        Task<WebResponse> GetMedia(WebRequest request);
        /// <summary>
        /// Corresponds to GetDevicePublicInfo, which the controller inherits from
        /// IDevicePublicInfoProvider.
        /// </summary>
        Task<WebResponse> GetDevicePublicInfo(WebRequest request);

        Task<WebResponse> GetKnownNetworks(WebRequest request);

        Task<WebResponse> GetMediaImages(WebRequest request);
        Task<WebResponse> AddMediaImage(WebRequest request);
        Task<WebResponse> EraseUserContent(WebRequest request);

        Task<WebResponse> GetLogArchiveIdentifiers(WebRequest request);
        Task<WebResponse> GetAnalyticArchiveIdentifiers(WebRequest request);
        /// <summary>
        /// The controller returns archives as Stream, while the result here is a WebResponse.
        /// </summary>
        Task<WebResponse> GetLogArchive(WebRequest request);
        Task<WebResponse> GetAnalyticArchive(WebRequest request);
        Task<WebResponse> DeleteLogArchives(WebRequest request);
        Task<WebResponse> DeleteAnalyticArchives(WebRequest request);
        Task<WebResponse> GetPinCode(WebRequest request);

        Task<WebResponse> SetDevicePower(WebRequest request);
        Task<WebResponse> SetEnginePower(WebRequest request);

        Task<WebResponse> GetWallStatus(WebRequest request);
        Task<WebResponse> GetWallConfiguration(WebRequest request);
        Task<WebResponse> ActivateWall(WebRequest request);
        Task<WebResponse> SetWallConfiguration(WebRequest request);
        Task<WebResponse> SetMode(WebRequest request);

        /// <summary>
        /// No member here corresponds to the controller's SetLogCollectorQueueSize.
        /// </summary>
        Task<WebResponse> GetOnlineLogs(WebRequest request);
        Task<WebResponse> GetSoftwareUpdateStatus(WebRequest request);

        Task<WebResponse> SetLicense(WebRequest request);

        /// <summary>
        /// Named like the controller's TogglePlaybackRepeat rather than as a Set method.
        /// </summary>
        Task<WebResponse> TogglePlaybackRepeat(WebRequest request);
        Task<WebResponse> GetPlaybackTime(WebRequest request);
        Task<WebResponse> SeekPlayback(WebRequest request);

        /// <summary>
        /// A single entry point for fast playback, matching the controller's single
        /// SetFastPlaybackMode.
        /// </summary>
        Task<WebResponse> SetFastPlaybackMode(WebRequest request);
        Task<WebResponse> GetLastActivationResult(WebRequest request);

        Task<WebResponse> UpdateMediaAdditionalInfo(WebRequest request);

        Task<WebResponse> GetDiagnosticScreenStatus(WebRequest request);
        Task<WebResponse> RotateScreen(WebRequest request);

        Task<WebResponse> SetDiagnosticScreenActive(WebRequest request);
        /// <summary>
        /// Same name as the controller's ActivateDevice, whose email argument does not appear here.
        /// </summary>
        Task<WebResponse> ActivateDevice(WebRequest request);

        Task<WebResponse> AddNetwork(WebRequest request);
        Task<WebResponse> RemoveNetwork(WebRequest request);

        Task<WebResponse> SetColorSettings(WebRequest request);
        Task<WebResponse> GetCustomCmsSettings(WebRequest request);
        Task<WebResponse> SetCustomCmsSettings(WebRequest request);

        Task<WebResponse> SetEngineSpeed(WebRequest request);
        Task<WebResponse> GenerateWebmanagerAuthToken(WebRequest request);
    }
}
