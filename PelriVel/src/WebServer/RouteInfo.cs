using System;
using System.Threading.Tasks;

namespace PelriVel.WebServer
{
    /// <summary>
    /// A route table entry: the handler and whether the route needs authorization.
    /// </summary>
    public sealed class RouteInfo
    {
        public Func<WebRequest, Task<WebResponse>> RouteHandler { get; }
        public bool RequireAuth { get; }

        public RouteInfo(Func<WebRequest, Task<WebResponse>> routeHandler, bool requireAuth)
        {
            RouteHandler = routeHandler;
            RequireAuth = requireAuth;
        }
    }
}
