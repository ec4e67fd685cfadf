/*
 * Handles every exception, since each one is an Exception, returning 500 with
 * ApiErrors.UnknownError and logging the stack trace, so it has to come last in the error-handler
 * list.
 */
using System;
using System.Threading.Tasks;

namespace PelriVel.WebServer.WebRequestChainHandlers
{
    public sealed class UnknownErrorChainHandler : IWebRequestProcessingErrorChainHandler
    {
        public Task<WebRequestErrorChainHandlerResult> TryHandle(WebRequest request, Exception exception)
        {
            string message = $"Unknown error: {exception.GetMessage()}";
            bool logStacktrace = true;
            return Utils.TryHandle<Exception>(exception, System.Net.HttpStatusCode.InternalServerError, message, ApiErrors.UnknownError, logStacktrace);
        }
    }
}
