using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace PelriVel.WebServer
{
    /// <summary>
    /// Serves files from the base directory by request path, never from outside it.
    /// </summary>
    public sealed class StaticContentHandler : IStaticContentHandler
    {
        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".html"] = "text/html",
            [".htm"] = "text/html",
            [".css"] = "text/css",
            [".js"] = "application/javascript",
            [".json"] = "application/json",
            [".png"] = "image/png",
            [".jpg"] = "image/jpeg",
            [".jpeg"] = "image/jpeg",
            [".gif"] = "image/gif",
            [".svg"] = "image/svg+xml",
            [".ico"] = "image/x-icon",
            [".woff"] = "font/woff",
            [".woff2"] = "font/woff2",
            [".ttf"] = "font/ttf",
            [".txt"] = "text/plain",
        };

        private readonly List<string> _doNotCacheFiles = new List<string>();

        public string BaseDirectory { get; }
        public IReadOnlyList<string> DoNotCacheFiles => _doNotCacheFiles;

        public StaticContentHandler(string baseDirectory)
        {
            // Stored as a full path so it can be compared directly with the full paths built for
            // each request.
            BaseDirectory = Path.GetFullPath(baseDirectory);
        }

        public void DoNotCache(string path)
        {
            // Stored as a full path so the Contains check in HandleRequest can match the path it
            // builds; that match is case sensitive.
            _doNotCacheFiles.Add(Path.GetFullPath(path));
        }

        public Task<WebResponse> HandleRequest(WebRequest request)
        {
            (string route, _) = RouteParser.ParseRoute(request.Route);
            // The leading slash is trimmed because Path.Combine drops the base directory when the
            // second part is rooted; GetFullPath then resolves any ".." segments.
            string path = Path.GetFullPath(Path.Combine(BaseDirectory, Uri.UnescapeDataString(route).TrimStart('/')));
            // The separator is appended so that a sibling such as "/www2" cannot pass a prefix
            // check against "/www".
            bool isInBaseDirectory = path.StartsWith(BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal);

            if (!isInBaseDirectory || !File.Exists(path))
            {
                WebServerUtils.LogRequest("Static content", request, HttpStatusCode.NotFound, "File is not found");
                return Task.FromResult<WebResponse>(HttpStatusCode.NotFound);
            }

            string contentType = ContentTypes.TryGetValue(Path.GetExtension(path), out string type) ? type : "application/octet-stream";
            // The opened file stream becomes the response body.
            var response = new WebResponse(HttpStatusCode.OK, File.OpenRead(path), null, contentType);
            if (!_doNotCacheFiles.Contains(path))
            {
                // 86400 seconds is one day.
                response.Headers.Add("Cache-Control", "max-age=86400");
                // The "R" format writes the RFC 1123 date form used in HTTP headers.
                response.Headers.Add("Last-Modified", File.GetLastWriteTimeUtc(path).ToString("R"));
            }

            WebServerUtils.LogRequest("Static content", request, HttpStatusCode.OK);
            return Task.FromResult(response);
        }
    }
}
