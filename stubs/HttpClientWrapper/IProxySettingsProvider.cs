// Stand-in for the HttpClientWrapper library (not served), written from its callers:
// the source of the proxy the clients go through; a null Proxy means a direct connection.
using System;
using System.Net;

namespace HttpClientWrapper
{
    public interface IProxySettingsProvider
    {
        WebProxy Proxy { get; }

        event EventHandler<WebProxy> ProxyChangedEvent;
    }
}
