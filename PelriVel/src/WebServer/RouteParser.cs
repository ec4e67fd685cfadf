using System;

namespace PelriVel.WebServer
{
    public static class RouteParser
    {
        /// <summary>
        /// Splits "path?query" into the path and the query (null when there is none).
        /// </summary>
        public static (string route, string query) ParseRoute(string route)
        {
            int index = route.IndexOf('?');
            return index < 0 ? (route, null) : (route.Substring(0, index), route.Substring(index + 1));
        }

        /// <summary>
        /// Routes are registered with or without the leading slash and in any case, and looked up
        /// by the request path, so the key ignores both.
        /// </summary>
        public static string GetRouteKey(string method, string route) =>
            $"{method.ToUpperInvariant()} {route.Trim('/').ToLowerInvariant()}";
    }
}
