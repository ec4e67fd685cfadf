/*
 * Request handler with a base directory, a read-only list of do-not-cache paths and a
 * DoNotCache(path) call.
 */
using System.Collections.Generic;

namespace PelriVel.WebServer
{
    public interface IStaticContentHandler : IWebRequestHandler
    {
        string BaseDirectory { get; }
        IReadOnlyList<string> DoNotCacheFiles { get; }
        void DoNotCache(string path);
    }
}
