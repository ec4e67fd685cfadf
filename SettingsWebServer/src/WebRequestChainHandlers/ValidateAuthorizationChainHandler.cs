/*
 * Requests to routes that require authorization are stopped with 401 when their session is not
 * authorized, but only while the device's activation status is Ok. In every other case the request
 * continues down the chain as NotHandled.
 */
using System.Net;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Webpage;
using PelriVel.WebServer;
using WebRequest = PelriVel.WebServer.WebRequest;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class ValidateAuthorizationChainHandler : IBeforeWebRequestProcessedChainHandler
    {
        public IActivationStatusProvider ActivationStatusProvider { get; }

        public ValidateAuthorizationChainHandler(IActivationStatusProvider activationStatusProvider)
        {
            ActivationStatusProvider = activationStatusProvider;
        }

        public async Task<WebRequestChainHandlerResult> TryHandle(WebRequest request, RouteInfo routeInfo)
        {
            // The check is gated on activation: for any status other than Ok, protected routes
            // pass through without the authorization test.
            if (ActivationStatusProvider.GetActivationStatus() == DeviceActivationStatus.Ok)
            {
                if (routeInfo.RequireAuth && !request.SessionToken.IsAuthorized)
                {
                    return WebRequestChainHandlerResult.Handled(HttpStatusCode.Unauthorized);
                }
            }

            return WebRequestChainHandlerResult.NotHandled;
        }
    }
}
