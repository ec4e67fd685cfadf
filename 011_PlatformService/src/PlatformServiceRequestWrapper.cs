using System;
using System.Net;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Platform;

namespace PlatformService
{
    /// <summary>
    /// Runs every platform request and records how it went: any HTTP answer means the platform
    /// is accessible, an exception means it is not and becomes an error response with status 0.
    /// </summary>
    public class PlatformServiceRequestWrapper : IPlatformServiceRequestWrapper
    {
        public DateTimeOffset? LastSuccessfulResponseTime { get; private set; }

        public HttpResponseInfo LastResponseInfo { get; private set; }

        public async Task<HttpResponse<T>> WrapRequest<T>(PlatformRequestMethod<T> request)
        {
            try
            {
                var response = await request().ConfigureAwait(false);
                OnResponse(response);
                return response;
            }
            catch (Exception ex)
            {
                OnException(ex);
                return HttpResponse.Error<T>(0);
            }
        }

        public async Task<HttpResponse> WrapRequest(PlatformRequestMethod request)
        {
            try
            {
                var response = await request().ConfigureAwait(false);
                OnResponse(response);
                return response;
            }
            catch (Exception ex)
            {
                OnException(ex);
                return HttpResponse.Error(0);
            }
        }

        private void OnResponse(HttpResponse response)
        {
            var time = Utilities.UtcTime;
            LastResponseInfo = new HttpResponseInfo(time, response.Status != 0, response.Status);
            if (response.IsOk)
            {
                LastSuccessfulResponseTime = time;
            }
        }

        private void OnException(Exception ex)
        {
            Logger.Warn("Platform request error: " + Utilities.GetMessage(ex));
            LastResponseInfo = new HttpResponseInfo(Utilities.UtcTime, false, 0);
        }
    }
}
