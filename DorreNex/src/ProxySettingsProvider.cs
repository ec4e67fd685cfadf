/*
 * Turns the proxy settings reported by the Wi-Fi manager into a WebProxy, keeps the latest one in
 * Proxy and raises each change again to its own subscribers. Proxy stays null until the first
 * change event arrives.
 */
using System;
using System.Net;
using System.Security;
using PelriVel.Wifi;
using HttpClientWrapper;

namespace DorreNex
{
    public class ProxySettingsProvider : IProxySettingsProvider
    {
        public IWifiManager WifiManager { get; }
        public WebProxy Proxy { get; private set; }

        public ProxySettingsProvider(IWifiManager wifiManager)
        {
            WifiManager = wifiManager;
            WifiManager.ProxySettingsChangedEvent += OnProxySettingsChanged;
        }

        public event EventHandler<WebProxy> ProxyChangedEvent;

        private void OnProxySettingsChanged(object sender, ProxyConfig proxyConfig)
        {
            // A null config clears Proxy, and subscribers then receive null.
            Proxy = GetProxyFromConfig(proxyConfig);
            ProxyChangedEvent?.Invoke(this, Proxy);
        }

        public static WebProxy GetProxyFromConfig(ProxyConfig config)
        {
            if (config == null)
            {
                return null;
            }
            var url = $"http://{config.Address}:{config.Port}/";
            var proxy = new WebProxy(url, true);
            if (config.Credentials != null)
            {
                proxy.Credentials = new NetworkCredential(config.Credentials.Username, config.Credentials.Password);
            }

            return proxy;
        }
    }
}
