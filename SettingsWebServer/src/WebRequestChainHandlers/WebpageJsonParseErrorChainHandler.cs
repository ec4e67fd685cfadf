/*
 * Newtonsoft JsonException is mapped to a 400 response with problem type error, prefixing the
 * message with "json parse error: ".
 */
using System.Net;
using PelriVel;
using PelriVel.Webpage;
using Newtonsoft.Json;

namespace SettingsWebServer.WebRequestChainHandlers
{
    /// <summary>
    /// JsonException is the Newtonsoft base type for its reader and serialization exceptions.
    /// </summary>
    public sealed class WebpageJsonParseErrorChainHandler : BaseWebpageErrorChainHandler<JsonException>
    {
        public WebpageJsonParseErrorChainHandler(EncodeResponseChainHandler encodeResponseChainHandler) : base(encodeResponseChainHandler, false)
        {
        }

        public override string GetErrorMessage(JsonException exception) => "json parse error: " + exception.GetMessage();
        public override ProblemType GetProblemType(JsonException exception) => ProblemType.error;
        public override HttpStatusCode GetStatusCode(JsonException exception) => HttpStatusCode.BadRequest;
    }
}
