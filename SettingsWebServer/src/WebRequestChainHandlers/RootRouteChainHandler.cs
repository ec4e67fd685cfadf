/*
 * Serves the site root by rewriting a request for "/" to the index or login page. The page is
 * picked from the device activation status and the session's authorization, with separate Box and
 * Solo page paths. The rewritten request is then handed to the static content callback, and its
 * response is returned as handled.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.WebServer;
using PelriVel.Webpage;
using WebRequest = PelriVel.WebServer.WebRequest;
using WebResponse = PelriVel.WebServer.WebResponse;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class RootRouteChainHandler : IBeforeWebRequestProcessedChainHandler
    {
        public IActivationStatusProvider ActivationStatusProvider { get; }

        public IDeviceTypeProvider DeviceTypeProvider { get; }

        public Func<WebRequest, Task<WebResponse>> HandleStaticContentCallback { get; }

        public RootRouteChainHandler(
            IActivationStatusProvider activationStatusProvider,
            IDeviceTypeProvider deviceTypeProvider,
            Func<WebRequest, Task<WebResponse>> handleStaticContentCallback)
        {
            ActivationStatusProvider = activationStatusProvider;
            DeviceTypeProvider = deviceTypeProvider;
            HandleStaticContentCallback = handleStaticContentCallback;
        }

        public Task<WebRequestChainHandlerResult> TryHandle(WebRequest request, RouteInfo routeInfo) =>
            TryHandle(request);

        public async Task<WebRequestChainHandlerResult> TryHandle(WebRequest request)
        {
            // Only the exact path "/" is handled; all other routes go on unchanged.
            if(request.Route != "/")
            {
                return WebRequestChainHandlerResult.NotHandled;
            }

            WebpageRoute indexPageRoute = GetRootPagePath(request.SessionToken);
            string indexPagePath = DeviceTypeProvider.DeviceType == DeviceType.Box ? indexPageRoute.BoxRoute : indexPageRoute.SoloRoute;
            // Overwriting Route is how the static content callback learns which page to serve,
            // since it receives only the request.
            request.Route = indexPagePath;
            var response = await HandleStaticContentCallback.Invoke(request).ConfigureAwait(false);
            return WebRequestChainHandlerResult.Handled(response);
        }

        public WebpageRoute GetRootPagePath(WebpageSessionToken sessionToken)
        {
            if (ActivationStatusProvider.GetActivationStatus() != DeviceActivationStatus.Error)
            {
                return ViewRoutes.Index;
            }

            // When activation status is Error, only an authorized session reaches Index. A missing
            // or unauthorized token gets the login page, which is the same path for Box and Solo.
            if (sessionToken == null || !sessionToken.IsAuthorized)
            {
                return new WebpageRoute(ViewRoutes.Login, ViewRoutes.Login);
            }
            
            return ViewRoutes.Index;
        }
    }
}
