/*
 * CoreException is reported as a 500 response with problem type error and a message prefixed "Core
 * exception: ".
 */
using System.Net;
using PelriVel;
using PelriVel.Webpage;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class WebpageCoreErrorChainHandler : BaseWebpageErrorChainHandler<CoreException>
    {
        public WebpageCoreErrorChainHandler(EncodeResponseChainHandler encodeResponseChainHandler) : base(encodeResponseChainHandler, false)
        {
        }

        public override string GetErrorMessage(CoreException exception) => "Core exception: " + exception.GetMessage();
        public override ProblemType GetProblemType(CoreException exception) => ProblemType.error;
        /// <summary>
        /// Unlike argument, JSON and HTTP request errors, these are treated as server-side
        /// failures.
        /// </summary>
        public override HttpStatusCode GetStatusCode(CoreException exception) => HttpStatusCode.InternalServerError;
    }
}
