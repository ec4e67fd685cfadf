/*
 * ErrorResultException is mapped to a response built from the exception's error code and message.
 * A warning code gives a softer status and problem type than any other code.
 */
using System.Net;
using PelriVel;
using PelriVel.Webpage;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class WebpageErrorResultExceptionChainHandler : BaseWebpageErrorChainHandler<ErrorResultException>
    {
        public WebpageErrorResultExceptionChainHandler(EncodeResponseChainHandler encodeResponseChainHandler) : base(
            encodeResponseChainHandler, false)
        {
        }

        public override string GetErrorMessage(ErrorResultException exception) =>
            $"Error code: {exception.Error.Code}, message: {exception.Error.Message}";

        public override HttpStatusCode GetStatusCode(ErrorResultException exception)
        {
            // ApiErrors.Warning maps to the non-standard status 199 and every other code to 500.
            // Example: a warning error yields 199 with problem type warning, while any other code
            // yields 500 with problem type error.
            var statusCode = exception.Error.Code == ApiErrors.Warning ?
                (HttpStatusCode)199 : HttpStatusCode.InternalServerError;

            return statusCode;
        }

        public override ProblemType GetProblemType(ErrorResultException exception)
        {
            // Must stay in step with GetStatusCode, since both branch on the same warning check.
            var problemType = exception.Error.Code == ApiErrors.Warning ? ProblemType.warning : ProblemType.error;
            return problemType;
        }
    }
}
