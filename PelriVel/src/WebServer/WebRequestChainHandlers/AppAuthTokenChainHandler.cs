/*
 * Rejects requests to routes marked as requiring authentication unless they carry a token that the
 * injected TokenHandler accepts. It runs in the before-processing chain, where a 401 result stops
 * the chain and NotHandled lets the next handler or the route run.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace PelriVel.WebServer.WebRequestChainHandlers
{
    public sealed class AppAuthTokenChainHandler : IBeforeWebRequestProcessedChainHandler
    {
        public ITokenHandler TokenHandler { get; }

        public AppAuthTokenChainHandler(ITokenHandler tokenHandler) => TokenHandler = tokenHandler;

        public async Task<WebRequestChainHandlerResult> TryHandle(WebRequest request, RouteInfo routeInfo)
        {
            if (routeInfo.RequireAuth && !IsAuthTokenOk(request))
            {
                return WebRequestChainHandlerResult.Handled(HttpStatusCode.Unauthorized);
            }

            return WebRequestChainHandlerResult.NotHandled;
        }

        private bool IsAuthTokenOk(WebRequest request)
        {
            // Only the first header value is checked; an absent header gives null, which fails the
            // check.
            string token = request.Headers.GetValues("km-device-auth")?.FirstOrDefault();

            return token != null && TokenHandler.IsValid(token);
        }
    }
}
