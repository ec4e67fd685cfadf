/*
 * Declares the web handlers for a box that manages other devices: box settings, firmware and
 * bootloader writes, service device status, wall activation, power and sync, and child device
 * listing. Like the single-device controller, each member maps a WebRequest to a Task of
 * WebResponse.
 */
using System.Threading.Tasks;
using PelriVel.WebServer;

namespace PelriVel.Webpage
{
    public interface IWebpageMasterboxController
    {
        Task<WebResponse> GetBoxSettings(WebRequest request);
        Task<WebResponse> SetDiagnosticScreenStatusForAll(WebRequest request);
        Task<WebResponse> InstallFirmware(WebRequest request);
        Task<WebResponse> GetServiceDeviceStatus(WebRequest request);
        Task<WebResponse> ResetServiceDeviceStatus(WebRequest request);
        Task<WebResponse> StartWallActivation(WebRequest request);
        Task<WebResponse> SetWallPower(WebRequest request);
        Task<WebResponse> IsWallSynced(WebRequest request);
        Task<WebResponse> SyncBoxNetworks(WebRequest request);
        /// <summary>
        /// Writing the bootloader comes with reset-status and cancel handlers, so a caller can
        /// clear a finished update's status or abort one in progress.
        /// </summary>
        Task<WebResponse> WriteBootloader(WebRequest request);
        Task<WebResponse> ResetBootloaderStatus(WebRequest request);
        Task<WebResponse> CancelBootloaderUpdate(WebRequest request);
        Task<WebResponse> GetChildDevices(WebRequest request);
    }
}
