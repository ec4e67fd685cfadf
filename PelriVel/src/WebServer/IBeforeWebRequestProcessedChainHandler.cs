/*
 * Chain step given the request and route info, but no response.
 */
using System.Threading.Tasks;

namespace PelriVel.WebServer
{
    public interface IBeforeWebRequestProcessedChainHandler
    {
        Task<WebRequestChainHandlerResult> TryHandle(WebRequest request, RouteInfo routeInfo);
    }
}
