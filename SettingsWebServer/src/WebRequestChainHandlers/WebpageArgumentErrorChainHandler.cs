/*
 * ArgumentException is turned into a 400 error response whose message starts with "Request is not
 * valid: ", followed by the exception's message.
 */
using System;
using System.Net;
using PelriVel;
using PelriVel.Webpage;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class WebpageArgumentErrorChainHandler : BaseWebpageErrorChainHandler<ArgumentException>
    {
        /// <summary>
        /// The false flag matches the other specific handlers; only the catch-all Exception handler
        /// passes true.
        /// </summary>
        public WebpageArgumentErrorChainHandler(EncodeResponseChainHandler encodeResponseChainHandler) : base(encodeResponseChainHandler, false)
        {
        }

        public override string GetErrorMessage(ArgumentException exception) => "Request is not valid: " + exception.GetMessage();
        public override ProblemType GetProblemType(ArgumentException exception) => ProblemType.error;
        public override HttpStatusCode GetStatusCode(ArgumentException exception) => HttpStatusCode.BadRequest;
    }
}
