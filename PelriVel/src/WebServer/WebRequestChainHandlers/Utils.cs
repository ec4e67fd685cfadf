/*
 * Shared body of the type-matching error handlers: each passes its exception type, status, message
 * and optional code, and gets back either NotHandled or a logged JSON error response.
 */
using System;
using System.Threading.Tasks;
using PelriVel.SingleApp;
using Newtonsoft.Json;

namespace PelriVel.WebServer.WebRequestChainHandlers
{
    public static class Utils
    {
        public static async Task<WebRequestErrorChainHandlerResult> TryHandle<T>(
            Exception exception,
            System.Net.HttpStatusCode statusCode,
            string error,
            int? errorCode = null,
            bool logStacktrace = false)
            where T : Exception
        {
            // The is-test also matches subclasses of T, which is why a T of Exception matches
            // everything.
            if (!(exception is T))
            {
                return WebRequestErrorChainHandlerResult.NotHandled;
            }

            // Without an explicit code the numeric status is used, e.g. BadRequest gives code 400
            // in the body.
            var response = new ErrorResponse(errorCode ?? (int)statusCode, error);
            string json = Utilities.SerializeJson(response);
            var webResponse = new WebResponse(statusCode, json);
            if (logStacktrace)
            {
                Logger.Warn($"Request handling error: {error}, stacktrace: {exception.StackTrace}");
            }
            else
            {
                Logger.Warn($"Request handling error: {error}");
            }

            return WebRequestErrorChainHandlerResult.Handled(webResponse);
        }
    }
}
