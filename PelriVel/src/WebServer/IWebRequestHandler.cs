/*
 * Turns one WebRequest into a WebResponse asynchronously.
 */
using System.Threading.Tasks;

namespace PelriVel.WebServer
{
    public interface IWebRequestHandler
    {
        Task<WebResponse> HandleRequest(WebRequest request);
    }
}
