/*
 * Wraps an HTTP client with the request helpers that platform services build on, using the
 * endpoint and timeout from the config given at construction. The PUT, GET and empty POST helpers
 * send the auth handler's current headers. They dispose the response inside the method and turn it
 * into an HttpResponse carrying the status code and the server Date header; only GET and empty
 * POST return a body. CreatePostRequest instead returns the raw message, which its caller must
 * dispose. The time methods read the Date header of a plain GET to get the time from the network.
 */
using PelriVel;
using PelriVel.Platform;
using HttpClientWrapper;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace PlatformService
{
    /// <summary>
    /// Performs requests to the Platform.
    /// </summary>
    public class BasePlatformService : IBasePlatformService
    {
        /// <summary>
        /// Passed to every request helper; the two time methods don't use it.
        /// </summary>
        protected readonly TimeSpan _requestTimeout;
        public string EndPoint { get; set; }
        public IHttpClient HttpClient { get; }
        public IAuthDataHandler AuthDataHandler { get; }

        public BasePlatformService(IHttpClient httpClient, IAuthDataHandler authDataHandler, PlatformServiceConfig config)
        {
            EndPoint = config.EndPoint;
            HttpClient = httpClient;
            _requestTimeout = config.RequestTimeout;
            AuthDataHandler = authDataHandler;
        }

        /// <summary>
        /// Reads authDataHandler.Headers when called, so a token refreshed between calls is used.
        /// </summary>
        protected Task<HttpResponse> PerformPutRequest(string uri, IAuthDataHandler authDataHandler, StringContent requestContent)
            => PerformPutRequest(uri, authDataHandler.Headers, requestContent);

        protected async Task<HttpResponse> PerformPutRequest(string uri, (string, string)[] headers, StringContent requestContent)
        {
            var response = await HttpClient.PutAsync(uri, HttpCompletionOption.ResponseContentRead, requestContent, _requestTimeout, headers)
                                                          .ConfigureAwait(false);
            using (response)
            {
                if (!response.IsSuccessStatusCode)
                {
                    // An error still keeps the Date header, so a caller can read server time even
                    // when the request fails.
                    return HttpResponse.Error(response.StatusCode, response.Headers.Date);
                }

                return HttpResponse.Ok(response.Headers.Date);
            }
        }

        /// <summary>
        /// The response comes back unread and undisposed, and the caller owns it.
        /// </summary>
        protected Task<HttpResponseMessage> CreatePostRequest(string uri, StringContent requestContent, (string, string)[] headers)
        {
            return HttpClient.PostAsync(uri, HttpCompletionOption.ResponseContentRead, requestContent, _requestTimeout, headers);
        }

        protected Task<HttpResponseMessage> CreatePostRequest(string uri, IAuthDataHandler authDataHandler, StringContent requestContent)
        {
            return CreatePostRequest(uri, requestContent, authDataHandler.Headers);
        }

        /// <summary>
        /// This private overload is used by the JSON GET below to join the handler's headers with a
        /// body reader.
        /// </summary>
        Task<HttpResponse<T>> PerformGetRequest<T>(string uri, IAuthDataHandler authDataHandler, Func<HttpContent, Task<T>> responseHandler)
            => PerformGetRequest(uri, responseHandler, authDataHandler.Headers);

        protected async Task<HttpResponse<T>> PerformGetRequest<T>(string uri, Func<HttpContent, Task<T>> responseHandler, (string, string)[] headers)
        {
            var response = await HttpClient.GetAsync(uri, _requestTimeout, headers).ConfigureAwait(false);

            using (response)
            {
                if (!response.IsSuccessStatusCode)
                {
                    // On failure the body is not read and the value is default(T).
                    return 
                        HttpResponse.Error<T>(response.StatusCode, default, response.Headers.Date);
                }

                // The reader must finish before the using block ends, since the content is
                // disposed with the response.
                var result = await responseHandler(response.Content).ConfigureAwait(false);
                return HttpResponse.Ok(result, response.Headers.Date);
            }

        }

        protected Task<HttpResponse<T>> PerformGetRequest<T>(string uri, IAuthDataHandler authDataHandler)
            => PerformGetRequest(uri, authDataHandler, JsonContentHandler<T>);

        // All platform responses (excluding downloaded packages) are represented as JSONs.
        protected static async Task<T> JsonContentHandler<T>(HttpContent content)
        {
            string result = await content.ReadAsStringAsync().ConfigureAwait(false);
            return Utilities.DeserializeJson<T>(result);
        }

        /// <summary>
        /// Logs the request name and sends an empty POST. An exception is turned into an error with
        /// status 0 and the exception message, so transport failures come back as a value instead
        /// of being thrown.
        /// </summary>
        protected async Task<HttpResponse<string>> UpdateRequest(string uri, IAuthDataHandler authDataHandler, string requestName)
        {
            Logger.Info(requestName);
            try
            {
                var response = await PerformEmptyPostRequest(uri, authDataHandler).ConfigureAwait(false);
                return response;
            }
            catch (Exception ex)
            {
                Logger.Warn(requestName + " error: " + ex.Message);
                return HttpResponse.Error<string>(0, ex.Message);
            }
        }

        /// <summary>
        /// If contentHandler is given, it rewrites the body text before it is wrapped; null keeps
        /// the raw text.
        /// </summary>
        protected async Task<HttpResponse<string>> PerformEmptyPostRequest(string uri, IAuthDataHandler authDataHandler, Func<string, string> contentHandler = null)
        {
            var response = await HttpClient.PostAsync(uri, _requestTimeout, authDataHandler.Headers)
                                           .ConfigureAwait(false);
            using (response)
            {
                if (!response.IsSuccessStatusCode)
                {
                    return HttpResponse.Error<string>(response.StatusCode, null, response.Headers.Date);
                }

                var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (contentHandler != null)
                {
                    result = contentHandler(result);
                }

                return HttpResponse.Ok(result, response.Headers.Date);
            }
        }

        /// <summary>
        /// Tries the platform host first and falls back to a second public host only when the first
        /// result is not Ok.
        /// </summary>
        public async Task<HttpResponse> GetPlatformHttpTime()
        {
            var platformTimeResponse = await GetInternetHttpTime("http://cms.device-platform.example").ConfigureAwait(false);
            if (platformTimeResponse.IsOk)
            {
                return platformTimeResponse;
            }

            return await GetInternetHttpTime("http://google.com").ConfigureAwait(false);
        }

        public async Task<HttpResponse> GetInternetHttpTime(string url)
        {
            try
            {
                // Only the headers are awaited and the status code is not checked, so any response
                // with a Date header counts as Ok, even a 404.
                using (var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    var date = response.Headers.Date;
                    if (!date.HasValue)
                    {
                        // A response without a Date header is reported as InternalServerError.
                        return HttpResponse.Error(HttpStatusCode.InternalServerError);
                    }

                    return HttpResponse.Ok(response.Headers.Date);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Can't get internet time via HTTP: " + Utilities.GetMessage(ex));
                // Status 0 marks a failure in which no response arrived.
                return HttpResponse.Error(0);
            }
        }
    }
}
