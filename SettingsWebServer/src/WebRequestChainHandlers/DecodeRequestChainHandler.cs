/*
 * Runs before processing to decode the incoming request in place through Utils.DecodeRequest, then
 * returns NotHandled, producing no response of its own.
 */
using System.Threading.Tasks;
using PelriVel.WebServer;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class DecodeRequestChainHandler : IBeforeWebRequestProcessedChainHandler
    {
        public Task<WebRequestChainHandlerResult> TryHandle(WebRequest request, RouteInfo routeInfo)
        {
            Utils.DecodeRequest(request);
            return Task.FromResult(WebRequestChainHandlerResult.NotHandled);
        }
    }
}
