using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using HttpClientWrapper;
using Newtonsoft.Json.Linq;
using PelriVel;
using PelriVel.Downloader;
using PelriVel.Platform;

namespace PlatformService
{
    /// <summary>
    /// The platform client: every request goes through the request wrapper, which records the
    /// response info that the LEDs and the connection state read. Downloads are handed to the
    /// download service over the chunk downloader.
    /// </summary>
    public class PlatformService : BasePlatformService, IPlatformService
    {
        /// <summary>
        /// Built in the constructor from the same config rather than injected, so downloads always
        /// go through PlatformDownloadService.
        /// </summary>
        private readonly IPlatformDownloadService _downloadService;

        public IPlatformServiceRequestWrapper RequestWrapper { get; }

        /// <summary>
        /// Both values come from RequestWrapper and change only for wrapped requests. The download
        /// methods below bypass it.
        /// </summary>
        public DateTimeOffset? LastSuccessfulResponseTime => RequestWrapper.LastSuccessfulResponseTime;

        public HttpResponseInfo LastResponseInfo => RequestWrapper.LastResponseInfo;

        public PlatformService(IHttpClient httpClient,
                               IAuthDataHandler authDataHandler,
                               PlatformServiceConfig config,
                               IPlatformServiceRequestWrapper requestWrapper,
                               IDownloadManager downloadManager,
                               IDownloader chunkDownloader,
                               DownloadPackageStrategyFactory packageStrategyFactory,
                               DownloadStrategyFactory mediaStrategyFactory)
            : base(httpClient, authDataHandler, config)
        {
            RequestWrapper = requestWrapper;
            _downloadService = new PlatformDownloadService(config, downloadManager, chunkDownloader, packageStrategyFactory, mediaStrategyFactory);
        }

        public Task<HttpResponse<PlatformActivationResult>> ActivateDevice(string email)
        {
            return RequestWrapper.WrapRequest(async () =>
            {
                // The platform explains a refusal in the body, so it is read on every status.
                using (var response = await CreatePostRequest(EndPoint + PlatformRoutes.Activate, AuthDataHandler, JsonContent(new { email })).ConfigureAwait(false))
                {
                    // The body must be read inside the using block, because the response is
                    // disposed on leaving it.
                    var result = await JsonContentHandler<PlatformActivationResult>(response.Content).ConfigureAwait(false);
                    // Headers.Date is null when the server sends no Date header.
                    return HttpResponse.FromStatus(response.StatusCode, result, response.Headers.Date);
                }
            });
        }

        public Task<HttpResponse<PlatformDeviceSettings>> GetSettings()
            => RequestWrapper.WrapRequest(() => PerformGetRequest<PlatformDeviceSettings>(EndPoint + PlatformRoutes.Settings, AuthDataHandler));

        public Task<HttpResponse> SetSshTunnelPublicKey(string publicKey)
            => RequestWrapper.WrapRequest(() => PerformPutRequest(EndPoint + PlatformRoutes.SshTunnelPublicKey, AuthDataHandler, JsonContent(new { publicKey })));

        public Task<HttpResponse<PlatformPlaylist>> GetPlaylist()
        {
            return RequestWrapper.WrapRequest(() => PerformGetRequest(EndPoint + PlatformRoutes.Playlist,
                async content => PlatformPlaylist.Parse(await content.ReadAsStringAsync().ConfigureAwait(false)),
                AuthDataHandler.Headers));
        }

        public Task<HttpResponse<List<DeviceUpdateTask>>> GetPackageUpdates(GetUpdatesRequest request)
        {
            // Nulls become empty strings and values are percent-encoded, so both parameters are
            // always present. For example, "1.2 b" is sent as "1.2%20b".
            var uri = EndPoint + PlatformRoutes.Updates
                      + "?firmwareVersion=" + Uri.EscapeDataString(request.FirmwareVersion ?? "")
                      + "&metaPackageVersion=" + Uri.EscapeDataString(request.MetaPackageVersion ?? "");
            return RequestWrapper.WrapRequest(() => PerformGetRequest<List<DeviceUpdateTask>>(uri, AuthDataHandler));
        }

        public Task<HttpResponse<string>> UpdatePinCode()
            => RequestWrapper.WrapRequest(() => PerformEmptyPostRequest(EndPoint + PlatformRoutes.PinCode, AuthDataHandler, body => JObject.Parse(body)["code"]?.ToString()));

        public Task<HttpResponse<string>> UpdateAppToken()
            => RequestWrapper.WrapRequest(() => PerformEmptyPostRequest(EndPoint + PlatformRoutes.AppToken, AuthDataHandler, body => JObject.Parse(body)["appToken"]?.ToString()));

        public Task<HttpResponse<PackageInfo>> GetPackageInfo(string id)
            => RequestWrapper.WrapRequest(() => PerformGetRequest<PackageInfo>(EndPoint + PlatformRoutes.Package(id), AuthDataHandler));

        public Task<HttpResponse<PackageInfo>> GetFirmwarePackageInfo()
            => RequestWrapper.WrapRequest(() => PerformGetRequest<PackageInfo>(EndPoint + PlatformRoutes.Firmware, AuthDataHandler));

        public Task<HttpResponse<string>> ReportPlaylistReady()
            => RequestWrapper.WrapRequest(() => UpdateRequest(EndPoint + PlatformRoutes.PlaylistReady, AuthDataHandler, "Report playlist ready"));

        public Task<HttpResponse> SendLogs(IReadOnlyList<PlatformLogRecord> logs)
            => RequestWrapper.WrapRequest(() => PerformPostRequest(EndPoint + PlatformRoutes.Logs, logs));

        public Task<HttpResponse> SendAnalytic(IReadOnlyList<PlatformAnalyticReport> logs)
            => RequestWrapper.WrapRequest(() => PerformPostRequest(EndPoint + PlatformRoutes.Analytics, logs));

        public Task<HttpResponse<PlatformScheduleScheme>> GetSchedule()
            => RequestWrapper.WrapRequest(() => PerformGetRequest<PlatformScheduleScheme>(EndPoint + PlatformRoutes.PowerManagement, AuthDataHandler));

        public IDownloadTask DownloadMedia(string mediaId, Stream output) => _downloadService.DownloadMedia(mediaId, output);

        public IDownloadTask DownloadMedia(string mediaId, string outputFilename, string tempFilePath = null)
            => _downloadService.DownloadMedia(mediaId, outputFilename, tempFilePath);

        public IDownloadTask DownloadPackage(IPlatformDownloadPackageInfo package, Stream output) => _downloadService.DownloadPackage(package, output);

        public IDownloadTask DownloadPackage(IPlatformDownloadPackageInfo package, string path, string tempFilePath = null)
            => _downloadService.DownloadPackage(package, path, tempFilePath);

        public void Cancel(IDownloadTask task) => _downloadService.Cancel(task);

        /// <summary>
        /// Only the status and the Date header are kept, and the response body is ignored.
        /// </summary>
        private async Task<HttpResponse> PerformPostRequest(string uri, object body)
        {
            using (var response = await CreatePostRequest(uri, AuthDataHandler, JsonContent(body)).ConfigureAwait(false))
            {
                return HttpResponse.FromStatus(response.StatusCode, response.Headers.Date);
            }
        }

        /// <summary>
        /// StringContent sets the Content-Type to application/json with charset utf-8.
        /// </summary>
        private static StringContent JsonContent(object body)
            => new StringContent(Utilities.SerializeJson(body), Encoding.UTF8, "application/json");
    }
}
