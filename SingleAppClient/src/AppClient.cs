/*
 * Wraps a device's HTTP control API: each public method builds a URL under EndPoint, sends one
 * request through the injected IHttpClient with the shared auth header and timeout, and turns the
 * reply into an HttpResponse. Commands go through the PerformPost/Put/Delete helpers, which
 * serialize a request object to JSON and keep only the status code and Date header. Queries go
 * through PerformGetRequest or similar code, which deserializes the JSON body with Newtonsoft.Json
 * on success and returns a default value with the error status otherwise. UploadMedia uses a
 * separate MediaUploadClient connection to the media server, while HttpMediaUpload streams the
 * file over HTTP. Identifier collections are sent as one comma-separated, URL-encoded query value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Web;
using PelriVel;
using PelriVel.SingleApp;
using PelriVel.Wifi;
using CustomCms = PelriVel.CustomCms;

namespace SingleAppClient
{
    /// <summary>
    /// All fields are readonly and set in the constructor, so every call reads the same token,
    /// headers, timeout and endpoint. Public operations are virtual and the helpers are protected,
    /// so a subclass can replace single calls or add routes with the same request and response
    /// handling.
    /// </summary>
    public class AppClient : IAppClient
    {
        /// <summary>
        /// Sent in the auth header built by GenerateHeaders and also passed to MediaUploadClient
        /// for uploads to the media server.
        /// </summary>
        private readonly string _token;
        /// <summary>
        /// Passed to every IHttpClient call; UploadMedia uses args.ConnectTimeout for its connect
        /// step instead.
        /// </summary>
        protected readonly TimeSpan _timeout;
        /// <summary>
        /// Parsed once in the constructor and used only by UploadMedia to reach the media server.
        /// </summary>
        private readonly System.Net.IPAddress _mediaServerAddress;
        private readonly int _mediaServerPort;

        /// <summary>
        /// Base URL; methods append "/" and a resource name to it.
        /// </summary>
        public string EndPoint { get; }
        /// <summary>
        /// Every HTTP request in this class goes through this client.
        /// </summary>
        protected readonly HttpClientWrapper.IHttpClient _httpClient;
        /// <summary>
        /// Built once and shared by all requests; HttpMediaUpload makes an extended copy instead of
        /// changing this array.
        /// </summary>
        protected readonly (string name, string value)[] _headers;
        /// <summary>
        /// Used only for the MediaUploadClient connection, not for the HTTP client.
        /// </summary>
        private readonly SslProtocols _sslProtocol;

        /// <summary>
        /// Uses the client returned by HttpClientManager.GetClient(null) and TLS for media uploads.
        /// </summary>
        public AppClient(string endPoint, string mediaServerAddress, int mediaServerPort, string token, TimeSpan timeout)
            : this(endPoint, mediaServerAddress, mediaServerPort, token, HttpClientWrapper.HttpClientManager.GetClient(null), timeout, SslProtocols.Tls)
        {
        }

        /// <summary>
        /// A null token throws before anything else is set. IPAddress.Parse accepts only an IP
        /// literal, so a host name in mediaServerAddress throws a FormatException here, not at
        /// upload time. The headers are generated last because they read _token.
        /// </summary>
        public AppClient(string endPoint, string mediaServerAddress, int mediaServerPort, string token, HttpClientWrapper.IHttpClient httpClient, TimeSpan timeout, SslProtocols sslProtocol = SslProtocols.Tls)
        {
            _token = token ?? throw new NullReferenceException("Token can't be null");
            _httpClient = httpClient;
            _mediaServerAddress = System.Net.IPAddress.Parse(mediaServerAddress);
            _mediaServerPort = mediaServerPort;
            _timeout = timeout;
            _sslProtocol = sslProtocol;
            EndPoint = endPoint;
            _headers = GenerateHeaders();
        }

        /// <summary>
        /// The single header pair carries the token on every request that uses _headers.
        /// </summary>
        private (string name, string value)[] GenerateHeaders()
        {
            return new[] { ("km-device-auth", _token) };
        }

        /// <summary>
        /// The route is nameof(ApplyPlayerCmd), so renaming the method changes the URL. The
        /// command, optional time and optional serial list are sent as a JSON body.
        /// </summary>
        virtual public Task<HttpResponse> ApplyPlayerCmd(SingleAppPlayerCmdCode cmd, DateTimeOffset? time = null, IReadOnlyList<string> deviceSerialNumbers = null)
        {
            string uri = EndPoint + "/" + nameof(ApplyPlayerCmd);
            var request = new ApplyPlayerCmdRequest(cmd, time, deviceSerialNumbers);
            return PerformPostRequest(uri, request);
        }

        /// <summary>
        /// Sends the shared _headers; use the three-argument overload when extra headers are
        /// needed.
        /// </summary>
        protected Task<HttpResponseMessage> CreatePostRequest(string uri, HttpContent content = null)
        {
            return CreatePostRequest(uri, _headers, content);
        }

        /// <summary>
        /// With ResponseContentRead the task completes only after the response body has been read.
        /// </summary>
        protected Task<HttpResponseMessage> CreatePutRequest(string uri, HttpContent content = null)
        {
            return _httpClient.PutAsync(uri, HttpCompletionOption.ResponseContentRead, content, _timeout, _headers);
        }

        /// <summary>
        /// Lets the caller supply its own header array, as HttpMediaUpload does to add Content-MD5.
        /// </summary>
        protected Task<HttpResponseMessage> CreatePostRequest(string uri, (string name, string value)[] headers, HttpContent content = null)
        {
            return _httpClient.PostAsync(uri, HttpCompletionOption.ResponseContentRead, content, _timeout, headers);
        }

        /// <summary>
        /// The content may be null for a DELETE with no body.
        /// </summary>
        protected Task<HttpResponseMessage> CreateDeleteRequest(string uri, HttpContent content = null)
        {
            return _httpClient.DeleteAsync(uri, HttpCompletionOption.ResponseContentRead, content, _timeout, _headers);
        }

        /// <summary>
        /// The cast to HttpContent is required: a bare null would match both the content overload
        /// and the header-array overload.
        /// </summary>
        protected async Task<HttpResponse> PerformPostRequest(string uri)
        {
            using (var response = await CreatePostRequest(uri, (HttpContent)null).ConfigureAwait(false))
            {
                return HttpResponse.FromStatus(response.StatusCode, response.Headers.Date);
            }
        }

        /// <summary>
        /// Only the status code and Date header are returned; any response body is ignored.
        /// </summary>
        protected async Task<HttpResponse> PerformDeleteRequest(string uri)
        {
            using (var response = await CreateDeleteRequest(uri, null).ConfigureAwait(false))
            {
                return HttpResponse.FromStatus(response.StatusCode, response.Headers.Date);
            }
        }

        /// <summary>
        /// The request is serialized to JSON and sent as the DELETE body; both content and response
        /// are disposed when the method returns.
        /// </summary>
        protected async Task<HttpResponse> PerformDeleteRequest<T>(string uri, T request)
        {
            var json = Utilities.SerializeJson(request);
            using (var content = new StringContent(json))
            using (var response = await CreateDeleteRequest(uri, content).ConfigureAwait(false))
            {
                return HttpResponse.FromStatus(response.StatusCode, response.Headers.Date);
            }
        }

        /// <summary>
        /// Any response body is discarded, so use the two-type-parameter overload when the reply
        /// carries data.
        /// </summary>
        protected async Task<HttpResponse> PerformPostRequest<T>(string uri, T request)
        {
            var json = Utilities.SerializeJson(request);
            using (var content = new StringContent(json))
            using (var response = await CreatePostRequest(uri, content).ConfigureAwait(false))
            {
                return HttpResponse.FromStatus(response.StatusCode, response.Headers.Date);
            }
        }

        /// <summary>
        /// Same as the JSON POST helper but with PUT.
        /// </summary>
        protected async Task<HttpResponse> PerformPutRequest<T>(string uri, T request)
        {
            var json = Utilities.SerializeJson(request);
            using (var content = new StringContent(json))
            using (var response = await CreatePutRequest(uri, content).ConfigureAwait(false))
            {
                return HttpResponse.FromStatus(response.StatusCode, response.Headers.Date);
            }
        }

        /// <summary>
        /// On a non-success status the body is not read and the value is default(Tout), so callers
        /// must check the status before using the value. On success the body is deserialized as
        /// Tout.
        /// </summary>
        protected async Task<HttpResponse<Tout>> PerformPostRequest<Tin, Tout>(string uri, Tin request)
        {
            var requestJson = Utilities.SerializeJson(request);
            using (var content = new StringContent(requestJson))
            using (var response = await CreatePostRequest(uri, content).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return HttpResponse.Error(response.StatusCode, default(Tout), response.Headers.Date);
                }

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Tout>(json);
                return HttpResponse.Ok(result, response.Headers.Date);
            }
        }

        /// <summary>
        /// Returns the IDs the server reports as deleted. For idList ["a b", "c"] the URL ends in
        /// "Media?idList=a+b,c".
        /// </summary>
        virtual public async Task<HttpResponse<List<string>>> DeleteMedia(IEnumerable<string> idList)
        {
            string uri = EndPoint + "/" + "Media" + "?" + nameof(idList) + "=" + GetQueryParam(idList);
            using (var response = await _httpClient.DeleteAsync(uri, _timeout, _headers).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return HttpResponse.Error(response.StatusCode, (List<string>)null, response.Headers.Date);
                }

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var deletedMediaIds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(json);
                return HttpResponse.Ok(deletedMediaIds, response.Headers.Date);
            }
        }

        /// <summary>
        /// Same request and result shape as DeleteMedia, on the Playlists route.
        /// </summary>
        virtual public async Task<HttpResponse<List<string>>> DeletePlaylists(IEnumerable<string> idList)
        {
            string uri = EndPoint + "/" + "Playlists" + "?" + nameof(idList) + "=" + GetQueryParam(idList);
            using (var response = await _httpClient.DeleteAsync(uri, _timeout, _headers).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return HttpResponse.Error(response.StatusCode, (List<string>)null, response.Headers.Date);
                }

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var deletedPlaylistIds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(json);
                return HttpResponse.Ok(deletedPlaylistIds, response.Headers.Date);
            }
        }

        /// <summary>
        /// The JSON is read into DeviceInfoInner and converted with ToDeviceInfo, so the wire
        /// format and the returned IDeviceInfo can differ.
        /// </summary>
        virtual public async Task<HttpResponse<IDeviceInfo>> GetDeviceInfo()
        {
            string uri = EndPoint + "/" + "DeviceInfo";
            using (var response = await _httpClient.GetAsync(uri, _timeout, _headers).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return HttpResponse.Error<IDeviceInfo>(response.StatusCode, null, response.Headers.Date);
                }

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var infoInner = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceInfoInner>(json);
                return HttpResponse.Ok<IDeviceInfo>(infoInner.ToDeviceInfo(), response.Headers.Date);
            }
        }

        /// <summary>
        /// A null param throws on ToString. A single string takes this overload because string is
        /// IEnumerable&lt;char&gt;, and char, being a value type, does not convert covariantly to
        /// IEnumerable&lt;object&gt;.
        /// </summary>
        protected string GetQueryParam(object param)
        {
            return HttpUtility.UrlEncode(param.ToString());
        }

        /// <summary>
        /// Each item is encoded separately and then joined, so the separating commas stay literal
        /// while a comma inside an item is encoded. An empty list gives an empty string.
        /// </summary>
        protected string GetQueryParam(IEnumerable<object> paramList)
        {
            return string.Join(",", paramList.Select(GetQueryParam));
        }

        /// <summary>
        /// A null idList asks for the plain MediaList route, but an empty list sends
        /// "MediaList?idList=", which is a different request.
        /// </summary>
        virtual public Task<HttpResponse<List<MediaInfo>>> GetMedia(IEnumerable<string> idList = null)
        {
            string idQueryParam = idList is null ? "" : GetQueryParam(idList);
            string uri = idList is null ? $"{EndPoint}/MediaList" : $"{EndPoint}/MediaList?{nameof(idList)}={idQueryParam}";
            return PerformGetRequest<List<MediaInfo>>(uri);
        }

        /// <summary>
        /// The route is the type name PlayingEntity.
        /// </summary>
        virtual public Task<HttpResponse<PlayingEntity>> GetPlayingEntity()
        {
            string uri = EndPoint + "/" + nameof(PlayingEntity);
            return PerformGetRequest<PlayingEntity>(uri);
        }

        /// <summary>
        /// Returns identifiers that GetLogArchive and DeleteLogArchives take.
        /// </summary>
        virtual public Task<HttpResponse<List<string>>> GetLogArchiveIdentifiers()
        {
            string uri = EndPoint + "/" + "LogArchiveIdentifiers";
            return PerformGetRequest<List<string>>(uri);
        }

        /// <summary>
        /// Returns identifiers that GetAnalyticArchive and DeleteAnalyticArchives take.
        /// </summary>
        virtual public Task<HttpResponse<List<string>>> GetAnalyticArchiveIdentifiers()
        {
            string uri = EndPoint + "/" + "AnalyticArchiveIdentifiers";
            return PerformGetRequest<List<string>>(uri);
        }

        /// <summary>
        /// The id goes into the query exactly as passed, without going through GetQueryParam.
        /// </summary>
        virtual public Task<HttpResponse<byte[]>> GetLogArchive(string id)
        {
            string uri = EndPoint + "/" + "LogArchive" + "?" + "id" + "=" + id;
            return GetArchive(uri);
        }

        /// <summary>
        /// Same as GetLogArchive on the AnalyticArchive route.
        /// </summary>
        virtual public Task<HttpResponse<byte[]>> GetAnalyticArchive(string id)
        {
            string uri = EndPoint + "/" + "AnalyticArchive" + "?" + "id" + "=" + id;
            return GetArchive(uri);
        }

        /// <summary>
        /// Returns the raw body bytes with no JSON parsing; on error the value is null.
        /// </summary>
        async private Task<HttpResponse<byte[]>> GetArchive(string uri)
        {
            using (var response = await _httpClient.GetAsync(uri, _timeout, _headers).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return HttpResponse.Error(response.StatusCode, (byte[])null, response.Headers.Date);
                }

                var content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

                return HttpResponse.Ok(content, response.Headers.Date);
            }
        }

        /// <summary>
        /// The query key is the literal "idList" rather than the parameter name.
        /// </summary>
        virtual public Task<HttpResponse<List<string>>> DeleteLogArchives(IEnumerable<string> identifiers)
        {
            string uri = EndPoint + "/" + "LogArchives" + "?" + "idList" + "=" + GetQueryParam(identifiers);
            return DeleteArchives(uri);
        }

        /// <summary>
        /// Same as DeleteLogArchives on the AnalyticArchives route.
        /// </summary>
        virtual public Task<HttpResponse<List<string>>> DeleteAnalyticArchives(IEnumerable<string> identifiers)
        {
            string uri = EndPoint + "/" + "AnalyticArchives" + "?" + "idList" + "=" + GetQueryParam(identifiers);
            return DeleteArchives(uri);
        }

        /// <summary>
        /// Returns the deleted identifiers parsed from the JSON body, or null with the error
        /// status.
        /// </summary>
        private async Task<HttpResponse<List<string>>> DeleteArchives(string uri)
        {
            using (var response = await _httpClient.DeleteAsync(uri, _timeout, _headers).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return HttpResponse.Error(response.StatusCode, (List<string>)null, response.Headers.Date);
                }

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(json);

                return HttpResponse.Ok(result, response.Headers.Date);
            }
        }

        /// <summary>
        /// Returns every playlist; this call takes no filter.
        /// </summary>
        virtual public Task<HttpResponse<List<SingleAppPlaylist>>> GetPlaylists()
        {
            string uri = EndPoint + "/" + "Playlists";
            return PerformGetRequest<List<SingleAppPlaylist>>(uri);
        }

        /// <summary>
        /// The media id, playOnce flag and optional time go in a JSON body.
        /// </summary>
        virtual public Task<HttpResponse> PlayMedia(string id, bool playOnce, DateTimeOffset? time = null)
        {
            string uri = $"{EndPoint}/{nameof(PlayMedia)}";
            var request = new PlayMediaRequest(id, playOnce, time);
            return PerformPostRequest(uri, request);
        }

        /// <summary>
        /// index defaults to 0, so the playlist starts at its first entry unless told otherwise.
        /// </summary>
        virtual public Task<HttpResponse> PlayPlaylist(string id, int index = 0, DateTimeOffset? time = null, IReadOnlyList<string> deviceSerialNumbers = null)
        {
            string uri = EndPoint + "/" + nameof(PlayPlaylist);
            var request = new PlayPlaylistRequest(id, index, time, deviceSerialNumbers);
            return PerformPostRequest(uri, request);
        }

        /// <summary>
        /// Connect must finish before UploadMedia is called on the same client, and the using block
        /// disposes the connection even if either step throws. The upload result is mapped to an
        /// HTTP status, and the reply message is passed where other methods pass the Date header.
        /// </summary>
        virtual public async Task<HttpResponse<string>> UploadMedia(MediaUploadArgs args)
        {
            using (var mediaUploadClient = new MediaUploadClient(_token, _sslProtocol))
            {
                await mediaUploadClient.Connect(_mediaServerAddress, _mediaServerPort, args.ConnectTimeout).ConfigureAwait(false);
                var response = await mediaUploadClient.UploadMedia(args).ConfigureAwait(false);
                return HttpResponse.FromStatus(ToHttpStatusCode(response.Result), response.Message);
            }
        }

        /// <summary>
        /// Maps Ok to 200, Error to 500 and AlreadyExists to 409; any other value throws
        /// ArgumentException instead of guessing a status.
        /// </summary>
        internal static HttpStatusCode ToHttpStatusCode(DataUploadResult response)
        {
            return response switch
            {
                DataUploadResult.Ok => HttpStatusCode.OK,
                DataUploadResult.Error => HttpStatusCode.InternalServerError,
                DataUploadResult.AlreadyExists => HttpStatusCode.Conflict,
                _ => throw new ArgumentException($"Unknown {nameof(DataUploadResult)} value: {response}"),
            };
        }

        /// <summary>
        /// The playlist object itself is the JSON body.
        /// </summary>
        virtual public Task<HttpResponse> UploadPlaylist(SingleAppPlaylist playlist)
        {
            string uri = EndPoint + "/" + "Playlist";
            return PerformPostRequest(uri, playlist);
        }

        /// <summary>
        /// On an error reply Value is null, so the volume becomes 0 while the error status is kept;
        /// check Status before trusting 0. A reply with Volume 35 gives 35.
        /// </summary>
        virtual public async Task<HttpResponse<int>> GetVolume()
        {
            string uri = $"{EndPoint}/Volume";
            var response = await PerformGetRequest<VolumeMessage>(uri).ConfigureAwait(false);
            return HttpResponse.FromStatus(response.Status, response.Value?.Volume ?? 0, response.Date);
        }

        /// <summary>
        /// The volume goes in the query string and the POST has no body.
        /// </summary>
        virtual public Task<HttpResponse> SetVolume(int volume)
        {
            string uri = $"{EndPoint}/Volume?value={volume}";
            return PerformPostRequest(uri);
        }

        /// <summary>
        /// The route is the type name DevicePublicInfo.
        /// </summary>
        virtual public Task<HttpResponse<DevicePublicInfo>> GetDevicePublicInfo()
        {
            string uri = EndPoint + "/" + nameof(DevicePublicInfo);
            return PerformGetRequest<DevicePublicInfo>(uri);
        }

        /// <summary>
        /// Returns the saved network configurations as a JSON list.
        /// </summary>
        virtual public Task<HttpResponse<List<AppNetworkConfig>>> GetKnownNetworks()
        {
            string uri = $"{EndPoint}/KnownNetworks";
            return PerformGetRequest<List<AppNetworkConfig>>(uri);
        }

        /// <summary>
        /// Shared GET path: on a non-success status the body is not read and the value is
        /// default(T), which is null for reference types and 0 or false for value types.
        /// </summary>
        protected async Task<HttpResponse<T>> PerformGetRequest<T>(string uri)
        {
            using (var response = await _httpClient.GetAsync(uri, _timeout, _headers).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return HttpResponse.Error(response.StatusCode, default(T), response.Headers.Date);
                }

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                var info = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
                return HttpResponse.Ok(info, response.Headers.Date);
            }
        }

        /// <summary>
        /// The image bytes are sent raw as the body, not as JSON; only the id is URL-encoded into
        /// the query.
        /// </summary>
        virtual public async Task<HttpResponse> UploadMediaImage(MediaImage preview)
        {
            string uri = $"{EndPoint}/{nameof(MediaImage)}?id={GetQueryParam(preview.Id)}";

            using (var content = new ByteArrayContent(preview.Data))
            using (var response = await CreatePostRequest(uri, content).ConfigureAwait(false))
            {
                return HttpResponse.FromStatus(response.StatusCode, response.Headers.Date);
            }
        }

        /// <summary>
        /// The body is a run of binary image records back to back, not JSON, so it is buffered in
        /// memory and cut into records one at a time.
        /// </summary>
        virtual public async Task<HttpResponse<List<MediaImage>>> GetMediaImages(IEnumerable<string> idList)
        {
            string uri = $"{EndPoint}/{nameof(MediaImage)}?idList={GetQueryParam(idList)}";
            using (var response = await _httpClient.GetAsync(uri, _timeout, _headers).ConfigureAwait(false))
            using (var memoryStream = new System.IO.MemoryStream())
            {
                if (!response.IsSuccessStatusCode)
                {
                    return HttpResponse.Error(response.StatusCode, (List<MediaImage>)null, response.Headers.Date);
                }

                // Copying leaves the stream at its end, so the position is reset before parsing.
                await response.Content.CopyToAsync(memoryStream).ConfigureAwait(false);

                var previews = new List<MediaImage>();
                memoryStream.Position = 0;
                // Each FromStream call moves the position past one record, which is what makes the
                // loop advance.
                while (memoryStream.Position < memoryStream.Length)
                {
                    MediaImage preview = MediaImage.FromStream(memoryStream);
                    // A null record ends parsing early; the images read so far are still returned
                    // with an Ok status.
                    if (preview is null)
                    {
                        return HttpResponse.Ok(previews, response.Headers.Date);
                    }

                    previews.Add(preview);
                }
                return HttpResponse.Ok(previews, response.Headers.Date);
            }
        }

        /// <summary>
        /// The body is a gzip archive that is decoded into one OnlineLogsArchive.
        /// </summary>
        virtual public async Task<HttpResponse<OnlineLogsArchive>> GetOnlineLogs(DateTimeOffset startTime, int? queueSize = null, string devToken = null)
        {
            // startTime is sent in the form CoreUtils.GetCoreTimestamp produces, not as ISO text.
            string uri = $"{EndPoint}/OnlineLogs?{nameof(startTime)}={CoreUtils.GetCoreTimestamp(startTime)}";
            if (queueSize.HasValue)
            {
                // size is added only when queueSize has a value, so the server default applies
                // otherwise.
                uri += $"&size={queueSize.Value}";
            }

            using (var response = await _httpClient.GetAsync(uri, _timeout, _headers).ConfigureAwait(false))
            using (var memoryStream = new System.IO.MemoryStream())
            {
                if (!response.IsSuccessStatusCode)
                {
                    return HttpResponse.Error(response.StatusCode, (OnlineLogsArchive)null, response.Headers.Date);
                }

                await response.Content.CopyToAsync(memoryStream).ConfigureAwait(false);

                // Rewinds after CopyToAsync so the gzip parser starts at the first byte.
                memoryStream.Position = 0;
                var logsArchive = LogUtils.ParseObjectFromGZipArchive<OnlineLogsArchive>(memoryStream);

                return HttpResponse.Ok(logsArchive, response.Headers.Date);
            }
        }

        /// <summary>
        /// A bool formats as "True" or "False" in the query string.
        /// </summary>
        virtual public Task<HttpResponse> SetDiagnosticScreenActive(bool isActive)
        {
            string uri = $"{EndPoint}/DiagnosticScreenActive?isActive={isActive}";
            return PerformPostRequest(uri);
        }

        /// <summary>
        /// Same query form as SetDiagnosticScreenActive, on the PlaybackRepeat route.
        /// </summary>
        virtual public Task<HttpResponse> SetPlaybackRepeat(bool isActive)
        {
            string uri = $"{EndPoint}/PlaybackRepeat?isActive={isActive}";
            return PerformPostRequest(uri);
        }

        /// <summary>
        /// angleSign is sent as an integer with no range check here.
        /// </summary>
        virtual public Task<HttpResponse> RotateScreen(int angleSign)
        {
            string uri = $"{EndPoint}/RotateScreen?angleSign={angleSign}";
            return PerformPostRequest(uri);
        }

        /// <summary>
        /// The enum formats as its member name, so renaming a DeviceMode member changes what the
        /// device receives.
        /// </summary>
        virtual public Task<HttpResponse> SetMode(DeviceMode mode)
        {
            string uri = $"{EndPoint}/Mode?mode={mode}";
            return PerformPostRequest(uri);
        }

        /// <summary>
        /// Read counterpart of SetDiagnosticScreenActive.
        /// </summary>
        virtual public Task<HttpResponse<DiagnosticScreenStatus>> GetDiagnosticScreenStatus()
        {
            string uri = $"{EndPoint}/DiagnosticScreenStatus";
            return PerformGetRequest<DiagnosticScreenStatus>(uri);
        }

        /// <summary>
        /// Read counterpart of SetPlaybackRepeat.
        /// </summary>
        virtual public Task<HttpResponse<PlaybackRepeatStatus>> GetPlaybackRepeatStatus()
        {
            string uri = $"{EndPoint}/PlaybackRepeatStatus";
            return PerformGetRequest<PlaybackRepeatStatus>(uri);
        }

        /// <summary>
        /// A JSON body is sent even when time is null.
        /// </summary>
        virtual public Task<HttpResponse> RestorePlaylist(DateTimeOffset? time = null)
        {
            string uri = EndPoint + "/" + nameof(RestorePlaylist);
            return PerformPostRequest(uri, new RestorePlaylistRequest(time));
        }

        /// <summary>
        /// Shares its route with GetWallConfiguration; only the HTTP method differs.
        /// </summary>
        virtual public Task<HttpResponse> SetWallConfiguration(WallConfiguration configuration)
        {
            string uri = $"{EndPoint}/{nameof(WallConfiguration)}";
            return PerformPostRequest(uri, configuration);
        }

        virtual public Task<HttpResponse<WallConfiguration>> GetWallConfiguration()
        {
            string uri = $"{EndPoint}/{nameof(WallConfiguration)}";
            return PerformGetRequest<WallConfiguration>(uri);
        }

        /// <summary>
        /// Returns the wall status, a separate type from the configuration set above.
        /// </summary>
        virtual public Task<HttpResponse<AppWallStatus>> GetWallStatus()
        {
            string uri = $"{EndPoint}/WallStatus";
            return PerformGetRequest<AppWallStatus>(uri);
        }

        /// <summary>
        /// Returns the current position as a PlaybackTimeResponse.
        /// </summary>
        virtual public Task<HttpResponse<PlaybackTimeResponse>> GetPlaybackTime()
        {
            string uri = $"{EndPoint}/PlaybackTime";
            return PerformGetRequest<PlaybackTimeResponse>(uri);
        }

        /// <summary>
        /// Math.Round uses banker's rounding by default, so 90.4 s becomes 90, 2.5 s becomes 2 and
        /// 3.5 s becomes 4; fractions are never sent.
        /// </summary>
        virtual public Task<HttpResponse> SeekPlayback(TimeSpan position, DateTimeOffset? time = null)
        {
            string uri = EndPoint + "/" + nameof(SeekPlayback);
            var seconds = (int)Math.Round(position.TotalSeconds);
            var request = new SeekPlaybackRequest(seconds, time);
            return PerformPostRequest(uri, request);
        }

        /// <summary>
        /// Enables fast playback with the given step.
        /// </summary>
        virtual public Task<HttpResponse> StartFastPlaybackMode(TimeSpan step) => SetFastPlaybackMode(true, step);

        /// <summary>
        /// Stopping sends enabled false with a step of 0.
        /// </summary>
        virtual public Task<HttpResponse> StopFastPlaybackMode() => SetFastPlaybackMode(false, TimeSpan.Zero);

        /// <summary>
        /// The step is rounded to whole seconds the same way as in SeekPlayback.
        /// </summary>
        virtual public Task<HttpResponse> SetFastPlaybackMode(bool enabled, TimeSpan step)
        {
            string uri = EndPoint + "/" + "FastPlaybackMode";
            var seconds = (int)Math.Round(step.TotalSeconds);
            var request = new FastPlaybackRequest(enabled, seconds);
            return PerformPostRequest(uri, request);
        }

        /// <summary>
        /// Read counterpart of SetFastPlaybackMode.
        /// </summary>
        virtual public Task<HttpResponse<FastPlaybackStatus>> GetFastPlaybackStatus()
        {
            string uri = EndPoint + "/" + nameof(FastPlaybackStatus);
            return PerformGetRequest<FastPlaybackStatus>(uri);
        }

        virtual public Task<HttpResponse<PlayerModeResponse>> GetPlayerMode()
        {
            string uri = EndPoint + "/" + "PlayerMode";
            return PerformGetRequest<PlayerModeResponse>(uri);
        }

        /// <summary>
        /// The email is wrapped in an ActivationRequest; the outcome is read separately with
        /// GetLastActivationResult.
        /// </summary>
        virtual public Task<HttpResponse> Activate(string email)
        {
            string uri = EndPoint + "/" + nameof(Activate);
            var request = new ActivationRequest(email);
            return PerformPostRequest(uri, request);
        }

        /// <summary>
        /// Same PowerRequest shape as SetEnginePower, on a different route.
        /// </summary>
        virtual public Task<HttpResponse> SetDevicePower(PowerRequest request)
        {
            string uri = EndPoint + "/" + "DevicePower";
            return PerformPostRequest(uri, request);
        }

        /// <summary>
        /// Same PowerRequest shape as SetDevicePower, on the EnginePower route.
        /// </summary>
        virtual public Task<HttpResponse> SetEnginePower(PowerRequest request)
        {
            string uri = EndPoint + "/" + "EnginePower";
            return PerformPostRequest(uri, request);
        }

        /// <summary>
        /// Returns the result of the last Activate call.
        /// </summary>
        virtual public Task<HttpResponse<ActivationResponse>> GetLastActivationResult()
        {
            string uri = EndPoint + "/" + "ActivationResult";
            return PerformGetRequest<ActivationResponse>(uri);
        }

        /// <summary>
        /// Returns the device's current PIN code.
        /// </summary>
        virtual public Task<HttpResponse<PinCodeResponse>> GetPinCode()
        {
            string uri = EndPoint + "/" + "PinCode";
            return PerformGetRequest<PinCodeResponse>(uri);
        }

        /// <summary>
        /// A query that uses POST, because it needs a JSON request body and also returns a typed
        /// reply.
        /// </summary>
        virtual public Task<HttpResponse<SoftwareUpdateStatusResponse>> GetSoftwareUpdateStatus(SoftwareUpdateStatusRequest request)
        {
            string uri = EndPoint + "/" + "SoftwareUpdateStatus";
            return PerformPostRequest<SoftwareUpdateStatusRequest, SoftwareUpdateStatusResponse>(uri, request);
        }

        /// <summary>
        /// The license request is sent as the JSON body.
        /// </summary>
        virtual public Task<HttpResponse> SetLicense(SetLicenseRequest request)
        {
            string uri = EndPoint + "/" + "License";
            return PerformPostRequest(uri, request);
        }

        /// <summary>
        /// The enum member name goes in the query string.
        /// </summary>
        virtual public Task<HttpResponse> SetWifiMode(WifiMode mode)
        {
            string uri = $"{EndPoint}/{nameof(WifiMode)}?wifiMode={mode}";
            return PerformPostRequest(uri);
        }

        /// <summary>
        /// AddNetwork and RemoveNetwork share the Network route; POST adds and DELETE removes.
        /// </summary>
        public virtual Task<HttpResponse> AddNetwork(AddNetworkRequest request)
        {
            string uri = EndPoint + "/" + "Network";
            return PerformPostRequest(uri, request);
        }

        /// <summary>
        /// The request travels as a JSON body on DELETE.
        /// </summary>
        public virtual Task<HttpResponse> RemoveNetwork(RemoveNetworkRequest request)
        {
            string uri = EndPoint + "/" + "Network";
            return PerformDeleteRequest(uri, request);
        }

        /// <summary>
        /// A null request sends a DELETE with no body; otherwise the request is serialized as the
        /// body.
        /// </summary>
        public virtual Task<HttpResponse> EraseUserContent(EraseUserContentRequest request)
        {
            string uri = EndPoint + "/" + "UserContent";
            if (request == null)
            {
                return PerformDeleteRequest(uri);
            }
            else
            {
                return PerformDeleteRequest(uri, request);
            }
        }

        /// <summary>
        /// Null name or id throws here, whereas the four-argument overload would send them as empty
        /// values. The stream must be seekable, since its position is read and restored.
        /// </summary>
        public virtual Task<HttpResponse> HttpMediaUpload(string name, string id, System.IO.Stream dataStream)
        {
            if (name == null) { throw new ArgumentNullException(nameof(name)); }
            if (id == null) { throw new ArgumentNullException(nameof(id)); }

            // Hashing reads the stream forward, so the position is saved and restored so the
            // upload sends the same bytes that were hashed.
            var position = dataStream.Position;
            string hash = Utilities.GetHexHash(Utilities.ComputeMd5Hash(dataStream));
            dataStream.Position = position;

            return HttpMediaUpload(name, id, hash, dataStream);
        }

        /// <summary>
        /// Null name or id becomes an empty query value. StreamContent sends from the stream's
        /// current position and disposes the stream when it is disposed.
        /// </summary>
        virtual public async Task<HttpResponse> HttpMediaUpload(string name, string id, string hash, System.IO.Stream dataStream)
        {
            var nameQuery = name is null ? "" : GetQueryParam(name);
            var idQuery = id is null ? "" : GetQueryParam(id);
            string uri = EndPoint + "/" + "Media" + "?" + nameof(name) + "=" + nameQuery + "&" + nameof(id) + "=" + idQuery;

            // _headers is shared, so adding Content-MD5 creates a new array instead of changing
            // it; an empty or null hash sends no Content-MD5 header.
            var headers = _headers;
            if (!string.IsNullOrEmpty(hash))
                headers = (from header in _headers
                           select header)
                          .Concat(new (string name, string value)[] { ("Content-MD5", hash ?? "") })
                          .ToArray();

            using (var content = new StreamContent(dataStream))
            using (var response = await CreatePostRequest(uri, headers, content).ConfigureAwait(false))
            {
                return HttpResponse.FromStatus(response.StatusCode, response.Headers.Date);
            }
        }

        /// <summary>
        /// The additional info is sent as a plain string body with PUT, and mediaId goes into the
        /// query as passed.
        /// </summary>
        virtual public async Task<HttpResponse> SetMediaAdditionalInfo(string mediaId, string additionalInfo)
        {
            string uri = EndPoint + "/" + "MediaAdditionalInfo" + "?" + nameof(mediaId) + "=" + mediaId;

            using (var content = new StringContent(additionalInfo))
            using (var response = await CreatePutRequest(uri, content).ConfigureAwait(false))
            {
                return HttpResponse.FromStatus(response.StatusCode, response.Headers.Date);
            }
        }

        /// <summary>
        /// Same email request as Activate, on the ActivateWall route.
        /// </summary>
        virtual public Task<HttpResponse> ActivateWall(string email)
        {
            string uri = EndPoint + "/" + nameof(ActivateWall);
            var request = new ActivationRequest(email);
            return PerformPostRequest(uri, request);
        }

        /// <summary>
        /// The argument goes into the query string as "value".
        /// </summary>
        virtual public Task<HttpResponse> SetBrightness(int volume)
        {
            string uri = $"{EndPoint}/Brightness?value={volume}";
            return PerformPostRequest(uri);
        }

        /// <summary>
        /// The color settings object is sent as the JSON body.
        /// </summary>
        public virtual Task<HttpResponse> SetColorSettings(ColorSettings colorSettings)
        {
            string uri = $"{EndPoint}/{nameof(ColorSettings)}";
            return PerformPostRequest(uri, colorSettings);
        }

        /// <summary>
        /// GetCustomCmsSettings and SetCustomCmsSettings share this route; GET reads the config and
        /// POST replaces it.
        /// </summary>
        virtual public Task<HttpResponse<CustomCms.CustomCmsClientLocalConfig>> GetCustomCmsSettings()
        {
            string uri = EndPoint + "/" + "CustomCmsSettings";
            return PerformGetRequest<CustomCms.CustomCmsClientLocalConfig>(uri);
        }

        virtual public Task<HttpResponse> SetCustomCmsSettings(CustomCms.CustomCmsClientLocalConfig config)
        {
            string uri = EndPoint + "/" + "CustomCmsSettings";
            return PerformPostRequest(uri, config);
        }

        /// <summary>
        /// The speed goes in the query string and the POST has no body.
        /// </summary>
        virtual public Task<HttpResponse> SetEngineSpeed(int engineSpeed)
        {
            string uri = $"{EndPoint}/EngineSpeed?value={engineSpeed}";
            return PerformPostRequest(uri);
        }

        /// <summary>
        /// Uses GET even though the name says it generates a token; the token comes back in the
        /// JSON reply.
        /// </summary>
        virtual public Task<HttpResponse<WebmanagerAuthTokenResponse>> GenerateWebmanagerAuthToken()
        {
            string uri = $"{EndPoint}/WebmanagerAuthToken";
            return PerformGetRequest<WebmanagerAuthTokenResponse>(uri);
        }
    }
}
