/*
 * Periodic service that polls the CMS for commands, runs each one against the local app's web
 * request handler as though it were an HTTP request, and posts the collected results back. Each
 * enabled iteration refreshes the run interval, fetches commands, handles them one by one with
 * duplicate Ids skipped, and then sends all results in one batch with retries. The app token from
 * the commands response travels as the km-device-auth header. A failure in a single command
 * becomes a result carrying a status code instead of aborting the batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.CustomCms;
using PelriVel.Services;
using PelriVel.WebServer;
using WebRequest = PelriVel.WebServer.WebRequest;
using WebResponse = PelriVel.WebServer.WebResponse;

namespace SingleAppService.CustomCms
{
    public class CustomCmsClientService : Service, ICustomCmsClientService
    {
        public static readonly TimeSpan DefaultRequestInterval = TimeSpan.FromMinutes(1);

        public IWebRequestHandler RequestHandler { get; }
        public ICustomCmsClient CustomCmsClient { get; }
        public CustomCmsClientConfig Config { get; }
        public CustomCmsClientLocalConfig LocalConfig { get; }

        public CustomCmsClientService(IWebRequestHandler requestHandler,
                                      ICustomCmsClient customCmsClient,
                                      CustomCmsClientConfig config,
                                      CustomCmsClientLocalConfig localConfig)
            : base("CustomCmsClientConfig", localConfig.RequestInterval)
        {
            RequestHandler = requestHandler;
            CustomCmsClient = customCmsClient;
            Config = config;
            LocalConfig = localConfig;
        }

        /// <summary>
        /// Accepts only values strictly between zero and 60 minutes: 5 minutes is kept, while 0 or
        /// 90 minutes falls back to the one-minute default.
        /// </summary>
        private TimeSpan GetRequestInterval()
        {
            TimeSpan localValue = LocalConfig.RequestInterval;
            bool valid = localValue > TimeSpan.Zero && localValue < TimeSpan.FromMinutes(60);
            return valid ? localValue : DefaultRequestInterval;
        }

        protected override Task RunMethod()
        {
            return RunIteration();
        }

        public async Task RunIteration()
        {
            // When disabled, the iteration returns before polling and leaves RunInterval as it
            // was.
            if (!LocalConfig.CustomCmsEnabled)
            {
                return;  
            }
            // Re-evaluated on every enabled iteration, so an out-of-range interval given to the
            // base constructor only applies until the first run.
            RunInterval = GetRequestInterval();
            HttpResponse<CommandsResponse> commands = await CustomCmsClient.GetCommands().ConfigureAwait(false);
            if (commands.IsError)
            {
                Logger.Info($"Can't get custom cms commands, status code: {commands.Status}");
                return;
            }
            // An empty token makes GetAppRequest omit the auth header.
            string appToken = commands.Value?.AppToken ?? "";
            await HandleCommands(commands.Value.Commands, appToken).ConfigureAwait(false);
        }

        public async Task HandleCommands(IReadOnlyCollection<DeviceCommand> commands, string appToken)
        {
            var responses = new List<DeviceCommandResult>();
            // Only the first command with a given Id is run; later ones are logged and get no
            // result, so Ids 3, 5, 3 produce two results.
            var handledIds = new HashSet<int>();
            foreach (DeviceCommand command in commands)
            {
                if (handledIds.Contains(command.Id))
                {
                    Logger.Warn($"Custom cms error: command with ID={command.Id} is already handled");
                    continue;
                }
                DeviceCommandResult commandResult = await HandleCommand(command, appToken).ConfigureAwait(false);
                responses.Add(commandResult);
                handledIds.Add(command.Id);
            }

            var request = new CommandResponsesRequest(responses);
            // The batch is sent even when it is empty.
            await SendBackCommandResponses(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Only the route part is compared; the query is ignored, and Method must match "POST"
        /// exactly.
        /// </summary>
        private static bool IsMediaDownloadCommand(DeviceCommand command)
        {
            (string route, string query) = RouteParser.ParseRoute(command.Route);
            return command.Method == "POST" && route == "Media".ToLowerInvariant();
        }

        public async Task<DeviceCommandResult> HandleCommand(DeviceCommand command, string appToken)
        {
            // Media commands take the download path because their request body must be the media
            // fetched from the CMS, not the command's JSON body.
            if (IsMediaDownloadCommand(command))
            {
                return await HandleMediaDownloadCommand(command, appToken).ConfigureAwait(false);
            }
            try
            {
                Logger.Info($"Handle {command.Method} {command.Route} command from custom cms");
                WebRequest request = GetAppRequest(command, appToken);
                WebResponse response = await RequestHandler.HandleRequest(request).ConfigureAwait(false);
                return GetDeviceCommandResult(command, response);
            }
            catch (Exception ex)
            {
                Logger.Warn($"Can't handle custom cms command: {command.Method} {command.Route}, error: {ex.GetMessage()}");
                // Any exception while building or handling the request is reported as a 400 result
                // for that command.
                return GetDeviceCommandResult(command, HttpStatusCode.BadRequest, null);
            }
        }

        public async Task<DeviceCommandResult> HandleMediaDownloadCommand(DeviceCommand command, string appToken)
        {
            Logger.Info("Handle media download command from custom cms");
            try
            {
                WebRequest request = GetAppRequest(command, appToken);
                // The media id comes from the "id" query variable of the command's route.
                string mediaId = request.GetQueryVariable("id", false);
                HttpResponse<CustomCmsMediaResult> mediaResponse = await CustomCmsClient.DownloadMedia(mediaId).ConfigureAwait(false);
                if (mediaResponse.IsError)
                {
                    // A failed download is reported with the CMS status, which is 0 when the
                    // download threw.
                    return GetDeviceCommandResult(command, mediaResponse.Status, null);
                }
                var headers = new NameValueCollection();
                if (!string.IsNullOrEmpty(mediaResponse.Value.ContentMd5))
                {
                    headers.Add("Content-MD5", mediaResponse.Value.ContentMd5);
                }
                // Unlike GetAppRequest, the token header is added even when it is empty.
                headers.Add("km-device-auth", appToken);

                // Rebuilds the request so the downloaded stream replaces the serialized command
                // body and the headers above replace those set by GetAppRequest.
                var requestWithMediaStream = new WebRequest(request.Method, request.Route, request.Query, headers, mediaResponse.Value.Content);
                WebResponse response = await RequestHandler.HandleRequest(requestWithMediaStream).ConfigureAwait(false);
                return GetDeviceCommandResult(command, response);
            }
            catch (Exception ex)
            {
                Logger.Info($"Handle media download command from custom cms error : {ex.GetMessage()}");
                // Any exception on this path, including one from the app handler, becomes a 500
                // result.
                return GetDeviceCommandResult(command, HttpStatusCode.InternalServerError, null);
            }
        }

        /// <summary>
        /// Tries up to SendResponsesMaxAttemptCount times and waits SendResponsesRetryInterval
        /// after every failed attempt, including the last; with a maximum of 3 and steady failure
        /// it runs fail, wait, fail, wait, fail, wait and then gives up, dropping the results. A
        /// count of zero or less sends nothing.
        /// </summary>
        public async Task SendBackCommandResponses(CommandResponsesRequest commandResponsesRequest)
        {
            int maxAttemptCount = Config.SendResponsesMaxAttemptCount;
            for (int i = 0; i < maxAttemptCount; ++i)
            {
                HttpResponse result = await CustomCmsClient.SendCommandResponses(commandResponsesRequest).ConfigureAwait(false);
                if (result.IsOk)
                {
                    return;
                }
                Logger.Info($"Send custom cms command-response error: {result.Status}");
                await Task.Delay(Config.SendResponsesRetryInterval).ConfigureAwait(false);
            }
        }

        public static WebRequest GetAppRequest(DeviceCommand command, string appToken)
        {
            var headers = new NameValueCollection();
            if (!string.IsNullOrEmpty(appToken))
            {
                headers.Add("km-device-auth", appToken);
            }
            // The command body is re-serialized to JSON and wrapped as a UTF-8 stream, so the app
            // handler reads it as an ordinary request body.
            string body = Utilities.SerializeJson(command.Body);
            Stream bodyStream = new MemoryStream(Encoding.UTF8.GetBytes(body));
            (string route, string query) = RouteParser.ParseRoute(command.Route);
            var webRequest = new WebRequest(command.Method, route, query, headers, bodyStream);
            return webRequest;
        }

        /// <summary>
        /// A null content stream gives a null body; otherwise the stream is read as text and parsed
        /// as JSON, and the status is stored as its numeric value.
        /// </summary>
        public static DeviceCommandResult GetDeviceCommandResult(DeviceCommand command, HttpStatusCode statusCode, Stream content)
        {
            object body = content == null
                        ? null
                        : Utilities.DeserializeJson(content.AsString());
            var result = new DeviceCommandResult(command.Id, command.Method, command.Route, (int)statusCode, body);
            return result;
        }

        /// <summary>
        /// Wraps the conversion so a response body that is not valid JSON becomes a 500 result
        /// instead of an exception.
        /// </summary>
        public static DeviceCommandResult GetDeviceCommandResult(DeviceCommand command, WebResponse appResponse)
        {
            try
            {
                DeviceCommandResult deviceCommandResult = GetDeviceCommandResult(command, appResponse.StatusCode, appResponse.Content);
                return deviceCommandResult;
            }
            catch (Exception e)
            {
                Logger.Warn($"Can't get custom cms command result: {command.Method} {command.Route}, error: {e.GetMessage()}");
                return GetDeviceCommandResult(command, HttpStatusCode.InternalServerError, null);
            }
        }
    }
}
