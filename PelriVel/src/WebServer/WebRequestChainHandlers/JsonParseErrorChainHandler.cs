/*
 * Maps Newtonsoft JsonException and its subclasses, such as reader or serialization errors, to a
 * 400 response with a JSON error body; other exceptions pass on.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PelriVel.WebServer.WebRequestChainHandlers
{
    public sealed class JsonParseErrorChainHandler : IWebRequestProcessingErrorChainHandler
    {
        public Task<WebRequestErrorChainHandlerResult> TryHandle(WebRequest request, Exception exception)
        {
            string message = $"Json parse error: {exception.GetMessage()}";
            return Utils.TryHandle<JsonException>(exception, System.Net.HttpStatusCode.BadRequest, message);
        }
    }
}
