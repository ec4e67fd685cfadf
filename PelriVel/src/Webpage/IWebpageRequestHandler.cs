using PelriVel.WebServer;

namespace PelriVel.Webpage
{
    /// <summary>
    /// The settings web page's request handler.
    /// </summary>
    public interface IWebpageRequestHandler : IWebRequestHandler
    {
    }
}
