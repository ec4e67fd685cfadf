/*
 * Handles the plain Exception type, giving a 500 response with problem type error and a message
 * prefixed "Unknown error: ".
 */
using System;
using System.Net;
using PelriVel;
using PelriVel.Webpage;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class WebpageUnknownErrorChainHandler : BaseWebpageErrorChainHandler<Exception>
    {
        /// <summary>
        /// This is the only handler here that passes true to the base constructor; the typed
        /// handlers all pass false.
        /// </summary>
        public WebpageUnknownErrorChainHandler(EncodeResponseChainHandler encodeResponseChainHandler) : base(encodeResponseChainHandler, true)
        {
        }
        public override string GetErrorMessage(Exception exception) => "Unknown error: " + exception.GetMessage();
        public override ProblemType GetProblemType(Exception exception) => ProblemType.error;
        public override HttpStatusCode GetStatusCode(Exception exception) => HttpStatusCode.InternalServerError;
    }
}
