/*
 * Marks the current session as authorized when the request's authToken query variable passes
 * IWebpageAuthTokenHandler.Authorize; it never produces a response itself.
 */
using System.Threading.Tasks;
using PelriVel.WebServer;
using PelriVel.Webpage;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class HandleAuthTokenChainHandler : IBeforeWebRequestProcessedChainHandler
    {
        public IWebpageAuthTokenHandler WebpageAuthTokenHandler { get; }

        public HandleAuthTokenChainHandler(IWebpageAuthTokenHandler webpageAuthTokenHandler)
        {
            WebpageAuthTokenHandler = webpageAuthTokenHandler;
        }

        public Task<WebRequestChainHandlerResult> TryHandle(WebRequest request, RouteInfo routeInfo) =>
            Task.FromResult(TryHandle(request));

        public WebRequestChainHandlerResult TryHandle(WebRequest request)
        {
            // The result of Authorize alone decides; a failed check leaves the session's state
            // unchanged.
            var authToken = request.GetQueryVariable("authToken", true);
            if (WebpageAuthTokenHandler.Authorize(authToken))
            {
                // This dereferences request.SessionToken, so this handler must run after
                // SetSessionTokenChainHandler has assigned one.
                request.SessionToken.Authorize();
            }

            return WebRequestChainHandlerResult.NotHandled;
        }
    }
}
