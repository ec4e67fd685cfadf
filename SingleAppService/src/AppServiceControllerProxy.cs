/*
 * Adapts web server requests to calls on an IAppServiceController. Each public method reads its
 * arguments from the request's query variables, headers or body, calls the controller, and turns
 * the result into a WebResponse. Results are serialized to JSON through SerializeJson, sent as
 * octet-stream for archives, images and logs, or passed through when the controller already yields
 * a WebResponse or a task of one. Plain HttpStatusCode and string values are returned directly,
 * which relies on implicit conversions to WebResponse. The class keeps no state of its own beyond
 * the controller reference.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.SingleApp;
using PelriVel.Webpage;
using PelriVel.WebServer;
using PelriVel.Wifi;
using WebRequest = PelriVel.WebServer.WebRequest;
using WebResponse = PelriVel.WebServer.WebResponse;

namespace SingleAppService
{
    /// <summary>
    /// Methods marked async that never await still run synchronously, but any exception they hit,
    /// such as a parse failure, is stored in the returned task. Methods without async, such as
    /// SetBrightness or SetMode, throw such exceptions straight to the caller instead.
    /// </summary>
    public class AppServiceControllerProxy : IAppServiceControllerProxy
    {
        public IAppServiceController Controller { get; }

        public AppServiceControllerProxy(IAppServiceController controller)
        {
            Controller = controller;
        }

        /// <summary>
        /// Text Activatation for device
        /// </summary>
        public async Task<WebResponse> ActivateDevice(WebRequest request)
        {
            var body = request.DeserializeBody<ActivationRequest>(true);

            // Start activation process but don't wait for result - it will be handled by backgroundTask
            Task.Run(() => Controller.ActivateDevice(body.Email));
            // OK is sent as soon as the activation work is queued, so this response says nothing
            // about the outcome. An exception thrown by Controller.ActivateDevice stays in the
            // discarded task and never reaches this response.
            return HttpStatusCode.OK;
        }

        /// <summary>
        /// Text Activatation for wall
        /// </summary>
        public async Task<WebResponse> ActivateWall(WebRequest request)
        {
            var body = request.DeserializeBody<ActivationRequest>(false);
            // Unlike ActivateDevice, wall activation runs before the response is built, and the
            // controller's result is returned as the response.
            return Controller.ActivateWall(body);
        }

        public async Task<WebResponse> AddMediaImage(WebRequest request)
        {
            string mediaImageId = request.GetQueryVariable("id", true);

            // A missing id query variable is answered with 400 before the body is read.
            if (mediaImageId == null)
            {
                return new WebResponse(HttpStatusCode.BadRequest, "Can't find 'id' header",
                    null, "application/json");
            }

            // Read the HTTP request content stream into memory
            using (var ms = new System.IO.MemoryStream())
            {
                // Copy the request content to the memory stream
                await request.Content.CopyToAsync(ms).ConfigureAwait(false);

                // The whole body is buffered in memory and ToArray copies it into the MediaImage.
                // The memory stream is disposed only after the controller has received that copy.
                var preview = new MediaImage(mediaImageId, ms.ToArray());
                Controller.AddMediaImage(preview);
            }

            return HttpStatusCode.OK;
        }

        public async Task<WebResponse> AddNetwork(WebRequest request)
        {
            var body = request.DeserializeBody<AddNetworkRequest>(true);
            // The last argument is passed as null. The controller's result carries both the
            // success flag, which picks 200 or 400, and the message sent back to the client.
            var result = Controller.AddNetwork(body.Ssid, body.SecurityType, body.Password, body.Hidden, null);
            var statusCode = result.IsOk ? HttpStatusCode.OK : HttpStatusCode.BadRequest;
            return new WebResponse(statusCode, result.Message, null, "application/json");
        }

        public Task<WebResponse> ApplyPlayerCommand(WebRequest request)
        {
            var body = request.DeserializeBody<ApplyPlayerCmdRequest>(true);
            // The controller's task is returned as is, so the controller decides the status and
            // content of the response.
            return Controller.ApplyPlayerCommand(body);
        }

        public async Task<WebResponse> DeleteAnalyticArchives(WebRequest request)
        {
            // The id list is required here: a request without it is refused as an argument error.
            string[] idList = request.GetQueryList("idList", false);
            return SerializeJson(Controller.DeleteAnalyticArchives(idList));
        }

        public async Task<WebResponse> DeleteLogArchives(WebRequest request)
        {
            // Same pattern as DeleteAnalyticArchives: whatever the controller returns is
            // serialized to JSON and sent with the default status of the string conversion.
            string[] idList = request.GetQueryList("idList", false);
            return SerializeJson(Controller.DeleteLogArchives(idList));
        }

        public async Task<WebResponse> DeleteMedia(WebRequest request)
        {
            string[] idList = request.GetQueryList("idList", false);
            return SerializeJson(Controller.DeleteMedia(idList));
        }

        public async Task<WebResponse> DeletePlaylists(WebRequest request)
        {
            string[] idList = request.GetQueryList("idList", false);
            return SerializeJson(Controller.DeletePlaylists(idList));
        }

        public Task<WebResponse> EraseUserContent(WebRequest request)
        {
            var body = request.DeserializeBody<EraseUserContentRequest>(true);
            return Controller.EraseUserContent(body);
        }

        public async Task<WebResponse> GetAnalyticArchive(WebRequest request)
        {
            string id = request.GetQueryVariable("id", false);
            var dataStream = Controller.GetAnalyticArchive(id);
            // The controller's stream becomes the response body unchanged, without any JSON
            // wrapping.
            return new WebResponse(HttpStatusCode.OK, dataStream, null, "application/octet-stream");
        }

        public async Task<WebResponse> GetAnalyticArchiveIdentifiers(WebRequest request)
        {
            return SerializeJson(Controller.GetAnalyticArchiveIdentifiers());
        }

        public async Task<WebResponse> GetDeviceInfo(WebRequest request)
        {
            var info = Controller.GetDeviceInfo();
            // DeviceInfo is mapped to DeviceInfoInner before serialization, so the JSON shape
            // follows DeviceInfoInner rather than the controller's type.
            return SerializeJson(DeviceInfoInner.FromDeviceInfo(info));
        }

        /// <summary>
        /// The controller's task is awaited inside SerializeJsonAsync, and its value is serialized
        /// only after it completes.
        /// </summary>
        public Task<WebResponse> GetDevicePublicInfo(WebRequest request) =>
            SerializeJsonAsync(Controller.GetDevicePublicInfo());

        public async Task<WebResponse> GetDiagnosticScreenStatus(WebRequest request)
        {
            return SerializeJson(Controller.GetDiagnosticScreenStatus());
        }

        public async Task<WebResponse> GetFastPlaybackStatus(WebRequest request)
        {
            return SerializeJson(Controller.GetFastPlaybackStatus());
        }

        public async Task<WebResponse> GetKnownNetworks(WebRequest request)
        {
            return SerializeJson(Controller.GetKnownNetworks());
        }

        public async Task<WebResponse> GetLastActivationResult(WebRequest request)
        {
            return SerializeJson(Controller.GetLastActivationResult());
        }

        public async Task<WebResponse> GetLogArchive(WebRequest request)
        {
            string id = request.GetQueryVariable("id", false);
            var dataStream = Controller.GetLogArchive(id);
            return new WebResponse(HttpStatusCode.OK, dataStream, null, "application/octet-stream");
        }

        public async Task<WebResponse> GetLogArchiveIdentifiers(WebRequest request)
        {
            return SerializeJson(Controller.GetLogArchiveIdentifiers());
        }

        public async Task<WebResponse> GetMedia(WebRequest request)
        {
            // Unlike the delete and image endpoints, GetMedia takes the idList query parameter as
            // optional: without it the controller gets null and lists all media.
            string[] idList = request.GetQueryList("idList", true);
            return SerializeJson(Controller.GetMedia(idList));
        }

        public async Task<WebResponse> GetMediaImages(WebRequest request)
        {
            string[] idList = request.GetQueryList("idList", false);
            var mediaImages = Controller.GetMediaImages(idList);
            // All requested images are packed into a single binary stream by MediaImage.ToStream.
            var stream = MediaImage.ToStream(mediaImages);
            return new WebResponse(HttpStatusCode.OK, stream, null, "application/octet-stream");
        }

        public async Task<WebResponse> GetOnlineLogs(WebRequest request)
        {
            string startDateString = request.GetQueryVariable("startTime", true);
            // startTime is parsed before anything else. A missing or non-numeric value makes
            // long.Parse throw, which faults the task before the queue size is touched.
            var startDate = long.Parse(startDateString);
            string sizeString = request.GetQueryVariable("size", true);
            // size is optional. When it is present, it resizes the log collector queue before the
            // logs are read; for example, size=500 sets the queue size to 500 and then
            // GetOnlineLogs runs.
            if (sizeString != null)
            {
                var size = int.Parse(sizeString);
                Controller.SetLogCollectorQueueSize(size);
            }

            var startTime = CoreUtils.GetTimeFromTimestamp(startDate);
            var logs = Controller.GetOnlineLogs(startTime);
            // The logs are returned as a GZip archive stream rather than as JSON.
            var stream = LogUtils.CreateGZipArchive(logs);
            return new WebResponse(HttpStatusCode.OK, stream, null, "application/octet-stream");
        }

        public async Task<WebResponse> GetPinCode(WebRequest request)
        {
            return SerializeJson(Controller.GetPinCode());
        }

        public async Task<WebResponse> GetPlaybackRepeatStatus(WebRequest request)
        {
            return SerializeJson(Controller.GetPlaybackRepeatStatus());
        }

        public Task<WebResponse> GetPlaybackTime(WebRequest request) =>
            SerializeJsonAsync(Controller.GetPlaybackTime());

        public async Task<WebResponse> GetPlayerMode(WebRequest request)
        {
            return SerializeJson(Controller.GetPlayerMode());
        }

        public Task<WebResponse> GetPlayingEntity(WebRequest request)
        {
            string extendedMediaInfo = request.GetQueryVariable("extendedMediaInfo", true);
            // A missing extendedMediaInfo defaults to false. bool.Parse accepts true or false in
            // any letter case and throws for any other text, and because this method is not async,
            // that exception reaches the caller directly.
            bool includeExtendedInfo = bool.Parse(extendedMediaInfo ?? "false");
            return SerializeJsonAsync(Controller.GetPlayingEntity(includeExtendedInfo));
        }

        public async Task<WebResponse> GetPlaylists(WebRequest request)
        {
            return SerializeJson(Controller.GetPlaylists());
        }

        public async Task<WebResponse> GetSoftwareUpdateStatus(WebRequest request)
        {
            var body = request.DeserializeBody<SoftwareUpdateStatusRequest>(true);
            return SerializeJson(Controller.GetSoftwareUpdateStatus(body));
        }

        public async Task<WebResponse> GetVolume(WebRequest request)
        {
            return SerializeJson(Controller.GetVolume());
        }

        public async Task<WebResponse> GetWallConfiguration(WebRequest request)
        {
            var configuration = Controller.GetWallConfiguration();
            // When no wall configuration exists, the response is an empty string instead of
            // serialized null.
            if (configuration == null)
            {
                return "";
            }
            return SerializeJson(configuration);
        }

        public async Task<WebResponse> GetWallStatus(WebRequest request)
        {
            return SerializeJson(Controller.GetWallStatus());
        }

        public Task<WebResponse> PlayMedia(WebRequest request)
        {
            var body = request.DeserializeBody<PlayMediaRequest>(true);
            return Controller.PlayMedia(body);
        }

        public Task<WebResponse> PlayPlaylist(WebRequest request)
        {
            var body = request.DeserializeBody<PlayPlaylistRequest>(true);
            return Controller.PlayPlaylist(body);
        }

        public async Task<WebResponse> RemoveNetwork(WebRequest request)
        {
            var body = request.DeserializeBody<RemoveNetworkRequest>(true);
            return Controller.RemoveNetwork(body.Ssid);
        }

        public Task<WebResponse> RestorePreviousPlaylist(WebRequest request)
        {
            var body = request.DeserializeBody<RestorePlaylistRequest>(true);
            // If DeserializeBody returns null, the controller is called with a null time.
            return Controller.RestorePreviousPlaylist(body?.Time);
        }

        public async Task<WebResponse> RotateScreen(WebRequest request)
        {
            // int.Parse throws if angleSign is missing or not an integer. Any integer is passed to
            // the controller unchanged, together with a null second argument.
            int angleSign = int.Parse(request.GetQueryVariable("angleSign", true));
            return Controller.RotateScreen(angleSign, null);
        }

        public async Task<WebResponse> SeekPlayback(WebRequest request)
        {
            var body = request.DeserializeBody<SeekPlaybackRequest>(true);
            return Controller.SeekPlayback(body);
        }

        public Task<WebResponse> SetBrightness(WebRequest request)
        {
            int value = int.Parse(request.GetQueryVariable("value", true));
            return Controller.SetBrightness(value);
        }

        public Task<WebResponse> SetDevicePower(WebRequest request)
        {
            var body = request.DeserializeBody<PowerRequest>(true);
            return Controller.SetDevicePower(body);
        }

        public Task<WebResponse> SetDiagnosticScreenActive(WebRequest request)
        {
            bool isActive = bool.Parse(request.GetQueryVariable("isActive", true));
            // isActive must parse as a boolean. deviceSerialNumbers is passed to the controller
            // exactly as GetQueryList returns it.
            string[] serialNumbers = request.GetQueryList("deviceSerialNumbers", true);
            return Controller.SetDiagnosticScreenActive(isActive, serialNumbers);
        }

        public Task<WebResponse> SetEnginePower(WebRequest request)
        {
            var body = request.DeserializeBody<PowerRequest>(true);
            return Controller.SetEnginePower(body);
        }

        public async Task<WebResponse> SetFastPlaybackMode(WebRequest request)
        {
            var body = request.DeserializeBody<FastPlaybackRequest>(true);
            return Controller.SetFastPlaybackMode(body);
        }

        public async Task<WebResponse> SetLicense(WebRequest request)
        {
            var body = request.DeserializeBody<SetLicenseRequest>(true);
            return Controller.SetLicense(body);
        }

        public Task<WebResponse> SetMode(WebRequest request)
        {
            string modeName = request.GetQueryVariable("mode", true);
            // Enum.Parse matches member names case-sensitively here. It also accepts a numeric
            // string, so "5" yields DeviceMode value 5 even when no member has that value.
            var mode = (DeviceMode)Enum.Parse(typeof(DeviceMode), modeName);

            return Controller.SetMode(mode);
        }

        public Task<WebResponse> SetVolume(WebRequest request)
        {
            int value = int.Parse(request.GetQueryVariable("value", true));
            return Controller.SetVolume(value);
        }

        public Task<WebResponse> SetWallConfiguration(WebRequest request)
        {
            var body = request.DeserializeBody<WallConfiguration>(true);
            return Controller.SetWallConfiguration(body);
        }

        public async Task<WebResponse> SetWifiMode(WebRequest request)
        {
            var modeText = request.GetQueryVariable("wifiMode", true);
            // Same parsing rules as SetMode, but because this method is async, a bad wifiMode
            // faults the returned task instead of throwing.
            var wifiMode = (WifiMode)Enum.Parse(typeof(WifiMode), modeText);
            return Controller.SetWifiMode(wifiMode);
        }

        public async Task<WebResponse> TogglePlaybackRepeat(WebRequest request)
        {
            bool isActive = bool.Parse(request.GetQueryVariable("isActive", true));
            return Controller.TogglePlaybackRepeat(isActive);
        }

        public async Task<WebResponse> UpdateMediaAdditionalInfo(WebRequest request)
        {
            var mediaId = request.GetQueryVariable("mediaId", false);
            // The body is read as a string through Utilities.AsString and passed on as the
            // additional info without any parsing.
            var additionalInfo = Utilities.AsString(request.Content);
            return Controller.UpdateMediaAdditionalInfo(mediaId, additionalInfo);
        }

        public Task<WebResponse> SetColorSettings(WebRequest request)
        {
            var body = request.DeserializeBody<ColorSettings>(true);
            return Controller.SetColorSettings(body);
        }

        public Task<WebResponse> UploadMedia(WebRequest request)
        {
            var name = request.GetQueryVariable("name", false);
            var id = request.GetQueryVariable("id", false);
            // Both id and name must be non-empty. Otherwise a warning is logged and a completed
            // 400 task is returned without calling the controller.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(name))
            {
                var error = "HTTP media download error: id or name is empty";
                Logger.Warn(error);
                return Task.FromResult(new WebResponse(
                    HttpStatusCode.BadRequest,
                    error,
                    null, "application/json"));
            }

            // The ?. and FirstOrDefault leave md5 null when GetValues returns null or no values,
            // so an upload without a Content-MD5 value still reaches the controller.
            string md5 = request.Headers.GetValues("Content-MD5")?.FirstOrDefault();
            var mediaRequest = new AddMediaRequest(name, id, md5);
            // Unlike AddMediaImage, the body stream is handed to the controller without buffering
            // it here.
            return Controller.UploadMedia(mediaRequest, request.Content);
        }

        public async Task<WebResponse> UploadPlaylist(WebRequest request)
        {
            var playlist = request.DeserializeBody<SingleAppPlaylist>(true);
            // OK is returned once UploadPlaylist returns. An exception from it faults the task
            // instead.
            Controller.UploadPlaylist(playlist);
            return HttpStatusCode.OK;
        }

        /// <summary>
        /// Returns a string, which callers return as a WebResponse through its implicit conversion.
        /// </summary>
        private static string SerializeJson(object value) => Utilities.SerializeJson(value);

        private static async Task<WebResponse> SerializeJsonAsync<T>(Task<T> task)
        {
            // The awaited value, even null, is handed to SerializeJson. ConfigureAwait(false)
            // keeps the continuation off any captured context.
            var value = await task.ConfigureAwait(false);
            return SerializeJson(value);
        }

        public async Task<WebResponse> GetCustomCmsSettings(WebRequest request)
        {
            return SerializeJson(Controller.GetCustomCmsSettings());
        }

        public async Task<WebResponse> SetCustomCmsSettings(WebRequest request)
        {
            var config = request.DeserializeBody<PelriVel.CustomCms.CustomCmsClientLocalConfig>(true);
            return Controller.SetCustomCmsSettings(config);
        }

        public Task<WebResponse> SetEngineSpeed(WebRequest request)
        {
            int value = int.Parse(request.GetQueryVariable("value", true));
            return Controller.SetEngineSpeed(value);
        }

        public async Task<WebResponse> GenerateWebmanagerAuthToken(WebRequest request)
        {
            // The generated token is sent back serialized as JSON, with no status chosen here.
            var response = Controller.GenerateWebmanagerAuthToken();
            return SerializeJson(response);
        }
    }
}
