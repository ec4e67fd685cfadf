/*
 * Wraps three HTTP calls to the configured CMS endpoint: fetching pending commands, posting their
 * results back, and downloading a media item by id. Each call builds its URI from
 * ConfigProvider.CustomCmsConfig.EndPoint at call time and sends a single deviceId header from
 * DeviceIdProvider. Any exception thrown during a call is swallowed and turned into an error
 * response whose status is default(HttpStatusCode), numerically 0, so callers never see the
 * exception itself. Command calls use the RequestTimeout given to the constructor, while media
 * downloads use a fixed five-minute timeout.
 */
using PelriVel;
using PelriVel.CustomCms;
using PelriVel.SingleApp;
using PelriVel.WebServer;
using HttpClientWrapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SingleAppService.CustomCms
{
    public class CustomCmsClient : ICustomCmsClient
    {
        public IStreamDownloader StreamDownloader { get; }
        public IDeviceIdProvider DeviceIdProvider { get; }
        public IHttpClient HttpClient { get; }
        public ICustomCmsConfigProvider ConfigProvider { get; }
        public TimeSpan RequestTimeout { get; }

        public CustomCmsClient(IStreamDownloader streamDownloader,
                               IDeviceIdProvider deviceIdProvider,
                               IHttpClient httpClient,
                               ICustomCmsConfigProvider configProvider,
                               TimeSpan requestTimeout)
        {
            StreamDownloader = streamDownloader;
            DeviceIdProvider = deviceIdProvider;
            HttpClient = httpClient;
            ConfigProvider = configProvider;
            RequestTimeout = requestTimeout;
        }

        /// <summary>
        /// Returns the whole media body buffered in memory together with its Content-MD5 value, and
        /// wraps the status through FromStatus without the explicit success check that GetCommands
        /// makes.
        /// </summary>
        public async Task<HttpResponse<CustomCmsMediaResult>> DownloadMedia(string mediaId)
        {
            string uri = $"{ConfigProvider.CustomCmsConfig.EndPoint}/media/{mediaId}";
            var mediaDownloadTimeout = TimeSpan.FromMinutes(5);
            try
            {
                using (var response = await HttpClient.GetAsync(uri, mediaDownloadTimeout, GetRequestHeaders()).ConfigureAwait(false))
                {
                    Stream contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                    // The body is copied because contentStream belongs to response, which the
                    // using block disposes as soon as the method returns; the MemoryStream
                    // survives, and the caller owns it.
                    var memoryStream = new MemoryStream();
                    await contentStream.CopyToAsync(memoryStream).ConfigureAwait(false);
                    // Rewinds after the copy so whoever consumes the result reads from the first
                    // byte rather than the end.
                    memoryStream.Position = 0;
                    // Content-MD5 is read from the content headers, not the response headers; only
                    // the first value is kept, and a missing header yields null.
                    string md5header = response.Content.Headers.TryGetValues("Content-MD5", out IEnumerable<string> md5Values)
                                     ? md5Values?.FirstOrDefault()
                                     : null;
                    var result = new CustomCmsMediaResult(memoryStream, md5header);
                    var httpResponse = HttpResponse.FromStatus(response.StatusCode, result, response.Headers.Date);
                    return httpResponse;
                }
            }
            catch (Exception)
            {
            }
            // Reached only after an exception; status 0 marks a transport-level failure that no
            // real HTTP status can produce.
            return HttpResponse.Error<CustomCmsMediaResult>(default(HttpStatusCode));
        }

        /// <summary>
        /// One name/value pair passed to every request so the CMS can identify the device.
        /// </summary>
        private (string name, string value) GetRequestHeaders()
        {
            return ("deviceId", DeviceIdProvider.DeviceId);
        }

        public async Task<HttpResponse<CommandsResponse>> GetCommands()
        {
            string uri = $"{ConfigProvider.CustomCmsConfig.EndPoint}/commands";
            try
            {
                using (var response = await HttpClient.GetAsync(uri, RequestTimeout, GetRequestHeaders()).ConfigureAwait(false))
                {
                    // A non-success status returns straight away with the real status and no
                    // value, skipping deserialization of the body.
                    if (!response.IsSuccessStatusCode)
                    {
                        return HttpResponse.Error<CommandsResponse>(response.StatusCode, null, response.Headers.Date);
                    }
                    string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var result = Utilities.DeserializeJson<CommandsResponse>(content);
                    var ret = HttpResponse.Ok(result, response.Headers.Date);
                    return ret;
                }
            }
            catch (Exception)
            {
            }
            return HttpResponse.Error<CommandsResponse>(default(HttpStatusCode));
        }

        public async Task<HttpResponse> SendCommandResponses(CommandResponsesRequest request)
        {
            string uri = $"{ConfigProvider.CustomCmsConfig.EndPoint}/command-responses";
            try
            {
                string json = Utilities.SerializeJson(request);
                using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                {
                    // ResponseHeadersRead is enough here because only the status code and the Date
                    // header are used from the reply.
                    using (var response = await HttpClient.PostAsync(uri, HttpCompletionOption.ResponseHeadersRead, content, RequestTimeout, GetRequestHeaders()).ConfigureAwait(false))
                    {
                        return HttpResponse.FromStatus(response.StatusCode, response.Headers.Date);
                    }
                }
            }
            catch (Exception)
            {
            }
            return HttpResponse.Error(default(HttpStatusCode));
        }
    }
}
