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

        public Task<HttpResponse<T>> WrapRequest<T>(PlatformRequestMethod<T> request)
            => Wrap(() => request(), () => HttpResponse.Error<T>(0));

        public Task<HttpResponse> WrapRequest(PlatformRequestMethod request)
            => Wrap(() => request(), () => HttpResponse.Error(0));

        private async Task<TResponse> Wrap<TResponse>(Func<Task<TResponse>> request, Func<TResponse> error)
            where TResponse : HttpResponse
        {
            try
            {
                var response = await request().ConfigureAwait(false);
                var time = Utilities.UtcTime;
                LastResponseInfo = new HttpResponseInfo(time, response.Status != 0, response.Status);
                if (response.IsOk)
                {
                    LastSuccessfulResponseTime = time;
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Warn("Platform request error: " + Utilities.GetMessage(ex));
                LastResponseInfo = new HttpResponseInfo(Utilities.UtcTime, false, 0);
                return error();
            }
        }
    }
}
