/*
 * Turns any ArgumentException, including derived types such as ArgumentNullException, into a 400
 * response; since no code is passed, the JSON error code also falls back to 400.
 */
using System;
using System.Threading.Tasks;

namespace PelriVel.WebServer.WebRequestChainHandlers
{
    public sealed class ArgumentErrorChainHandler : IWebRequestProcessingErrorChainHandler
    {
        public Task<WebRequestErrorChainHandlerResult> TryHandle(WebRequest request, Exception exception)
        {
            string message = $"Request is not valid: {exception.GetMessage()}";

            return Utils.TryHandle<ArgumentException>(
                exception,
                System.Net.HttpStatusCode.BadRequest,
                message,
                null);
        }
    }
}
