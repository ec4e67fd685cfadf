/*
 * Converts an ErrorResultException into a 500 response whose JSON body repeats the error's code
 * and message, and logs that error as a warning.
 */
using System;
using System.Threading.Tasks;
using PelriVel.SingleApp;
using Newtonsoft.Json;

namespace PelriVel.WebServer.WebRequestChainHandlers
{
    public sealed class ErrorResultExceptionChainHandler : IWebRequestProcessingErrorChainHandler
    {
        public async Task<WebRequestErrorChainHandlerResult> TryHandle(WebRequest request, Exception exception)
        {
            // The HTTP status is 500 whatever the error code is; other exception types return
            // NotHandled so the next error handler is tried.
            if (exception is ErrorResultException ex)
            {
                var error = new ErrorResponse(ex.Error.Code, ex.Error.Message);
                string json = Utilities.SerializeJson(error);

                const string format = "Request handling error. {0}";
                Logger.Warn(string.Format(format, ex.Error));
                
                var response = new WebResponse(System.Net.HttpStatusCode.InternalServerError, json);
                return WebRequestErrorChainHandlerResult.Handled(response);
            }

            return WebRequestErrorChainHandlerResult.NotHandled;
        }
    }
}
