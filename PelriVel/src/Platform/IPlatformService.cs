/*
 * Aggregate platform API. It combines the time, download, log-sending, schedule and response-info
 * contracts. It adds device activation by email, settings, SSH tunnel public key upload, playlist
 * fetch and ready report, package update and package info queries, and pin code and app token
 * renewal. Each added call returns an HttpResponse asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelriVel.Platform
{
    public interface IPlatformService :
        IBasePlatformService,
        IPlatformDownloadService,
        ILogSendingService,
        IScheduleProvider,
        IResponseInfoProvider
    {
        Task<HttpResponse<PlatformActivationResult>> ActivateDevice(string email);

        Task<HttpResponse<PlatformDeviceSettings>> GetSettings();

        Task<HttpResponse> SetSshTunnelPublicKey(string publicKey);

        Task<HttpResponse<PlatformPlaylist>> GetPlaylist();

        Task<HttpResponse<List<DeviceUpdateTask>>> GetPackageUpdates(
            GetUpdatesRequest request);

        Task<HttpResponse<string>> UpdatePinCode();

        Task<HttpResponse<string>> UpdateAppToken();

        Task<HttpResponse<PackageInfo>> GetPackageInfo(string id);

        Task<HttpResponse<PackageInfo>> GetFirmwarePackageInfo();

        Task<HttpResponse<string>> ReportPlaylistReady();
    }
}
