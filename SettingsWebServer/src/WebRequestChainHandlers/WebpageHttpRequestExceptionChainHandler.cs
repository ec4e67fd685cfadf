/*
 * HttpRequestException is turned into a 400 response with problem type error and a message
 * prefixed "HTTP request error: ".
 */
using System.Net;
using System.Net.Http;
using PelriVel;
using PelriVel.Webpage;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class WebpageHttpRequestExceptionChainHandler : BaseWebpageErrorChainHandler<HttpRequestException>
    {
        public WebpageHttpRequestExceptionChainHandler(EncodeResponseChainHandler encodeResponseChainHandler) : base(encodeResponseChainHandler, false)
        {
        }

        public override string GetErrorMessage(HttpRequestException exception) =>
            $"HTTP request error: {exception.GetMessage()}";

        public override ProblemType GetProblemType(HttpRequestException exception) => ProblemType.error;
        /// <summary>
        /// Failures of HTTP requests are reported to the page as a bad request, not as a 5xx
        /// status.
        /// </summary>
        public override HttpStatusCode GetStatusCode(HttpRequestException exception) => HttpStatusCode.BadRequest;
    }
}
