/*
 * Short-circuits every request with 503 and a plain-text reason while the core status provider
 * reports the core as disconnected; when connected it returns NotHandled so later handlers and the
 * route continue.
 */
using System.Threading.Tasks;

namespace PelriVel.WebServer.WebRequestChainHandlers
{
    public sealed class CoreConnectedChainHandler : IBeforeWebRequestProcessedChainHandler
    {
        public ICoreStatusProvider CoreStatusProvider { get; }
        
        public CoreConnectedChainHandler(ICoreStatusProvider coreStatusProvider)
        {
            this.CoreStatusProvider = coreStatusProvider;
        }

        public async Task<WebRequestChainHandlerResult> TryHandle(
            WebRequest request,
            RouteInfo routeInfo)
        {
            // The status is read once per request, so a connection change only affects requests
            // that arrive after it.
            if (this.CoreStatusProvider.IsCoreConnected)
            {
                return WebRequestChainHandlerResult.NotHandled;
            }

            var responseStatus = System.Net.HttpStatusCode.ServiceUnavailable;
            var response = new WebResponse(responseStatus, "Core is not connected");
            return WebRequestChainHandlerResult.Handled(response);
        }
    }
}
