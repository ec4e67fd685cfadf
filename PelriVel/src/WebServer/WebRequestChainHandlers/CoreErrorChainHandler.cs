/*
 * Maps a CoreException to a 500 response whose JSON body carries the ApiErrors.CoreError code and
 * the exception message; any other exception passes to the next error handler.
 */
using System;
using System.Threading.Tasks;

namespace PelriVel.WebServer.WebRequestChainHandlers
{
    public sealed class CoreErrorChainHandler : IWebRequestProcessingErrorChainHandler
    {
        public Task<WebRequestErrorChainHandlerResult> TryHandle(WebRequest request, Exception exception)
        {
            string message = $"Core error: {exception.GetMessage()}";

            return Utils.TryHandle<CoreException>(
                exception,
                System.Net.HttpStatusCode.InternalServerError,
                message,
                ApiErrors.CoreError);
        }
    }
}
