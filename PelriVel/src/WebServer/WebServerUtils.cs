/*
 * Converts core command results, Result values and serializable objects into WebResponse objects,
 * and formats the per-request debug log line that WebRequestHandler writes. The async overloads
 * await their task and then reuse the synchronous mapping.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using PelriVel.WebServer;
using Newtonsoft.Json;

namespace PelriVel.WebServer
{
    public static class WebServerUtils
    {
        public static WebResponse CoreCmdResultToWebResponse(CoreCmdResult result)
        {
            switch (result)
            {
                case CoreCmdResult.Ok:
                    // Success returns an empty 200 body through the implicit status-code
                    // conversion; every other value, including ones outside the listed cases,
                    // becomes 500 with a short text message.
                    return HttpStatusCode.OK;
                
                case CoreCmdResult.Busy:
                    return new WebResponse(
                        HttpStatusCode.InternalServerError,
                        "Core is busy");
                
                case CoreCmdResult.Error:
                    return new WebResponse(
                        HttpStatusCode.InternalServerError,
                        "Core response is error");
                
                case CoreCmdResult.ErrorMode:
                    return new WebResponse(
                        HttpStatusCode.InternalServerError,
                        "Core is in error mode");
                
                default:
                    return new WebResponse(
                        HttpStatusCode.InternalServerError,
                        "Unknown core response");
            }
        }
        public static WebResponse ResultToWebResponse(Result result)
        {
            if (result.IsOk)
            {
                return HttpStatusCode.OK;
            }

            // Only ApiErrors.InvalidArgument is treated as a client error (400); every other error
            // code becomes 500, with the serialized error as the body.
            var httpCode = result.Error.Code == ApiErrors.InvalidArgument
                ? HttpStatusCode.BadRequest
                : HttpStatusCode.InternalServerError;

            Logger.Warn($"Request handling error. {result.Error}");

            return new WebResponse(
                httpCode,
                Utilities.SerializeJson(result.Error),
                null,
                "application/json");
        }
        
        public static async Task<WebResponse> ResultToWebResponse(Task<Result> resultTask)
        {
            // A null task is rejected up front instead of failing inside the await.
            if (resultTask == null)
            {
                throw new ArgumentNullException(nameof(resultTask));
            }
            
            var result = await resultTask.ConfigureAwait(false);
            
            return ResultToWebResponse(result);
        }
        
        /// <summary>
        /// Extension form, so a pending core command can be written as
        /// task.CoreCmdResultToWebResponse().
        /// </summary>
        public static async Task<WebResponse> CoreCmdResultToWebResponse(this Task<CoreCmdResult> resultTask)
        {
            if (resultTask == null)
            {
                throw new ArgumentNullException(nameof(resultTask));
            }
            
            var result = await resultTask.ConfigureAwait(false);
            
            return CoreCmdResultToWebResponse(result);
        }
        
        public static string SerializeJson(object value) => Utilities.SerializeJson(value);
        
        public static async Task<WebResponse> SerializeJsonAsync<T>(Task<T> task)
        {
            T value = await task.ConfigureAwait(false);
            // The serialized string converts implicitly to a 200 response with JSON content type.
            return SerializeJson(value);
        }

        public static void LogRequest(string serverName, WebRequest request, HttpStatusCode responseCode, string message = null)
        {
            var query = request.Query;

            // With an empty query the line reads, e.g., Api GET /status request, response code:
            // OK, and a non-empty message is appended after a comma.
            var messageBuilder = new StringBuilder($"{serverName} {request.Method} {request.Route} request");
            if (string.IsNullOrEmpty(query))
            {
                messageBuilder.Append($", response code: {responseCode}");
            }
            else
            {
                var formatQuery = string.Join("?", query);
                messageBuilder.Append($"{formatQuery}, response code: {responseCode}");
            }

            if (!string.IsNullOrEmpty(message))
            {
                messageBuilder.Append($", {message}");
            }

            // Written at Debug level.
            Logger.Debug(messageBuilder.ToString());
        }
    }
}
