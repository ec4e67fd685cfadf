/*
 * Maps an HttpRequestException to a 400 response; with no code passed, the JSON error code becomes
 * 400 as well, and other exceptions go on to the next handler.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PelriVel.WebServer.WebRequestChainHandlers
{
    public sealed class HttpRequestExceptionChainHandler : IWebRequestProcessingErrorChainHandler
    {
        public Task<WebRequestErrorChainHandlerResult> TryHandle(WebRequest request, Exception exception)
        {
            string message = $"HTTP request error: {exception.GetMessage()}";
            return Utils.TryHandle<HttpRequestException>(exception, System.Net.HttpStatusCode.BadRequest, message);
        }
    }
}
