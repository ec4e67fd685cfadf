/*
 * Declares the asynchronous handlers behind the device's web page, one per operation: device
 * control, network, VLAN, IP and proxy settings, activation, playback, display and engine
 * settings. Every member takes a WebRequest and returns a Task of WebResponse, so a caller can
 * send any request to any handler without knowing the operation. Most settings come as Get/Set
 * pairs, though several setters have no matching getter here.
 */
using System.Threading.Tasks;
using PelriVel.WebServer;

namespace PelriVel.Webpage
{
    /// <summary>
    /// Because every member has the same shape, a router can store each one as a
    /// Func&lt;WebRequest, Task&lt;WebResponse&gt;&gt; and pick it by path. Adding a member means
    /// updating every implementer and any such routing table.
    /// </summary>
    public interface IWebpageController
    {
        Task<WebResponse> RotateDevice(WebRequest request);
        Task<WebResponse> EraseContent(WebRequest request);
        Task<WebResponse> ResetDevice(WebRequest request);
        Task<WebResponse> GetActivationState(WebRequest request);
        Task<WebResponse> GetNetworks(WebRequest request);
        Task<WebResponse> AddNetwork(WebRequest request);
        Task<WebResponse> EditNetwork(WebRequest request);
        Task<WebResponse> DeleteNetwork(WebRequest request);
        Task<WebResponse> SetVlanSettings(WebRequest request);
        Task<WebResponse> GetVlanSettings(WebRequest request);
        Task<WebResponse> SetVolume(WebRequest request);
        Task<WebResponse> SetLocalNtpClientEnabled(WebRequest request);
        /// <summary>
        /// HandleActivateRequest and HandleActivateResultRequest are separate entry points, so
        /// starting activation and reading its outcome are two distinct requests.
        /// </summary>
        Task<WebResponse> HandleActivateRequest(WebRequest request);
        Task<WebResponse> GetSerialNumber(WebRequest request);
        Task<WebResponse> HandleActivateResultRequest(WebRequest request);
        Task<WebResponse> SetEnginePower(WebRequest request);
        Task<WebResponse> VerifyKeys(WebRequest request);
        Task<WebResponse> GetBrightness(WebRequest request);
        Task<WebResponse> SetBrightness(WebRequest request);
        Task<WebResponse> GetDeviceMode(WebRequest request);
        Task<WebResponse> SetDeviceMode(WebRequest request);
        Task<WebResponse> GetDiagnosticScreenStatus(WebRequest request);
        Task<WebResponse> SetDiagnosticScreenStatus(WebRequest request);
        Task<WebResponse> GetIpSettings(WebRequest request);
        Task<WebResponse> SetIpSettings(WebRequest request);
        Task<WebResponse> GetProxySettings(WebRequest request);
        Task<WebResponse> SetProxySettings(WebRequest request);
        Task<WebResponse> SetEngineSpeed(WebRequest request);
        Task<WebResponse> GetPlaylists(WebRequest request);
        Task<WebResponse> SendPlayerCommand(WebRequest request);
        Task<WebResponse> PlayPlaylist(WebRequest request);
        Task<WebResponse> GetDeviceInfo(WebRequest request);
        Task<WebResponse> GetColorSettings(WebRequest request);
        Task<WebResponse> SetColorSettings(WebRequest request);
        /// <summary>
        /// This is separate from SetColorSettings, so switching the colour settings on or off is
        /// its own request, apart from sending their values.
        /// </summary>
        Task<WebResponse> SetColorSettingsEnabled(WebRequest request);
        Task<WebResponse> GetEngineAccess(WebRequest request);
        Task<WebResponse> GetEmergencyStopMode(WebRequest request);
        Task<WebResponse> SetEmergencyStopMode(WebRequest request);
        Task<WebResponse> GetHiddenNetworkAvailability(WebRequest request);
    }
}
