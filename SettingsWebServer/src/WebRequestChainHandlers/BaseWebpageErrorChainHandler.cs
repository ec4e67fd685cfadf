/*
 * Turns an exception of type T raised while a request is processed into a JSON problem response,
 * and passes over every other exception by returning NotHandled. Subclasses supply only the status
 * code, message and problem type. TryHandle combines these into a WebpageProblemResponse and
 * serializes it. When the request carries a session token, it then encrypts the result through
 * EncodeResponseChainHandler.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Webpage;
using PelriVel.WebServer;
using WebRequest = PelriVel.WebServer.WebRequest;
using WebResponse = PelriVel.WebServer.WebResponse;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public abstract class BaseWebpageErrorChainHandler<T> : IWebRequestProcessingErrorChainHandler
        where T : Exception
    {
        public EncodeResponseChainHandler EncodeResponseChainHandler { get; }

        public bool LogStacktrace { get; }

        public BaseWebpageErrorChainHandler(EncodeResponseChainHandler encodeResponseChainHandler, bool logStacktrace = false)
        {
            EncodeResponseChainHandler = encodeResponseChainHandler;
            LogStacktrace = logStacktrace;
        }

        public abstract HttpStatusCode GetStatusCode(T exception);
        public abstract string GetErrorMessage(T exception);
        public abstract ProblemType GetProblemType(T exception);

        public virtual Task<WebRequestErrorChainHandlerResult> TryHandle(WebRequest request, Exception exception)
        {
            // The pattern test filters by type and also gives the typed ex that the abstract
            // getters need; a subclass of T matches too.
            if (!(exception is T ex))
            {
                return Task.FromResult(WebRequestErrorChainHandlerResult.NotHandled);
            }

            var message = GetErrorMessage(ex);
            var statusCode = GetStatusCode(ex);
            var problemType = GetProblemType(ex);
            var content = new WebpageProblemResponse((int)statusCode, message, problemType);
            var contentStr = Utilities.SerializeJson(content);
            var response = new WebResponse(statusCode, contentStr, null, "application/json");

            // EncodeResponse reads the session token for both the cookie and the cipher, so a
            // request without one gets the plain JSON body instead.
            if (request.SessionToken != null)
            {
                EncodeResponseChainHandler.EncodeResponse(request, response);
            }

            // This is off by default in the constructor, so only the message is logged unless a
            // caller opts in.
            if (LogStacktrace)
            {
                Logger.Warn($"Request handling error: {message}, stacktrace: {exception.StackTrace}");
            }
            else
            {
                Logger.Warn($"Request handling error: {message}");
            }

            var result = WebRequestErrorChainHandlerResult.Handled(response);
            return Task.FromResult(result);
        }
    }
}
