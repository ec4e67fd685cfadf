/*
 * Chain step given the request, its route info and an already produced response.
 */
using System.Threading.Tasks;

namespace PelriVel.WebServer
{
    public interface IAfterWebRequestProcessedChainHandler
    {
        Task<WebRequestChainHandlerResult> TryHandle(WebRequest request, RouteInfo routeInfo, WebResponse response);
    }
}
