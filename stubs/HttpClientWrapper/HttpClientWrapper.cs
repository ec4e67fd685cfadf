// Stand-in for the HttpClientWrapper library (not served), written from its callers:
// an IHttpClient over one System.Net.Http.HttpClient; each request carries its own timeout and
// headers and goes through the proxy of its provider, asked again for every request.
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace HttpClientWrapper
{
    public class HttpClientWrapper : IHttpClient
    {
        private static IProxySettingsProvider _defaultProxySettingsProvider;

        private readonly IProxySettingsProvider _proxySettingsProvider;
        private readonly HttpClient _client;

        /// <summary>
        /// Sets the provider used by the clients that were given none.
        /// </summary>
        public static void SetProxySettingsProvider(IProxySettingsProvider proxySettingsProvider)
            => _defaultProxySettingsProvider = proxySettingsProvider;

        public HttpClientWrapper(IProxySettingsProvider proxySettingsProvider)
        {
            _proxySettingsProvider = proxySettingsProvider;
            var handler = new HttpClientHandler
            {
                Proxy = new ProviderProxy(this),
                UseProxy = true,
                ServerCertificateCustomValidationCallback = HttpsManager.ValidateCertificate
            };
            _client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
        }

        private WebProxy CurrentProxy => (_proxySettingsProvider ?? _defaultProxySettingsProvider)?.Proxy;

        public Task<HttpResponseMessage> GetAsync(string uri, HttpCompletionOption completionOption)
            => SendAsync(HttpMethod.Get, uri, completionOption, null, Timeout.InfiniteTimeSpan, null);

        public Task<HttpResponseMessage> GetAsync(string uri, TimeSpan timeout, params (string name, string value)[] headers)
            => SendAsync(HttpMethod.Get, uri, HttpCompletionOption.ResponseContentRead, null, timeout, headers);

        public Task<HttpResponseMessage> GetAsync(string uri, HttpCompletionOption completionOption, TimeSpan timeout, params (string name, string value)[] headers)
            => SendAsync(HttpMethod.Get, uri, completionOption, null, timeout, headers);

        public Task<HttpResponseMessage> PostAsync(string uri, TimeSpan timeout, params (string name, string value)[] headers)
            => SendAsync(HttpMethod.Post, uri, HttpCompletionOption.ResponseContentRead, null, timeout, headers);

        public Task<HttpResponseMessage> PostAsync(string uri, HttpCompletionOption completionOption, HttpContent content, TimeSpan timeout, params (string name, string value)[] headers)
            => SendAsync(HttpMethod.Post, uri, completionOption, content, timeout, headers);

        public Task<HttpResponseMessage> PutAsync(string uri, HttpCompletionOption completionOption, HttpContent content, TimeSpan timeout, params (string name, string value)[] headers)
            => SendAsync(HttpMethod.Put, uri, completionOption, content, timeout, headers);

        public Task<HttpResponseMessage> DeleteAsync(string uri, TimeSpan timeout, params (string name, string value)[] headers)
            => SendAsync(HttpMethod.Delete, uri, HttpCompletionOption.ResponseContentRead, null, timeout, headers);

        public Task<HttpResponseMessage> DeleteAsync(string uri, HttpCompletionOption completionOption, HttpContent content, TimeSpan timeout, params (string name, string value)[] headers)
            => SendAsync(HttpMethod.Delete, uri, completionOption, content, timeout, headers);

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string uri, HttpCompletionOption completionOption,
                                                          HttpContent content, TimeSpan timeout, (string name, string value)[] headers)
        {
            var request = new HttpRequestMessage(method, uri) { Content = content };
            foreach (var (name, value) in headers ?? Array.Empty<(string, string)>())
            {
                // Content headers (e.g. Content-Type) go on the body; without a body they are dropped.
                if (!request.Headers.TryAddWithoutValidation(name, value) && content != null)
                {
                    content.Headers.Remove(name);
                    content.Headers.TryAddWithoutValidation(name, value);
                }
            }

            using (var cancellation = new CancellationTokenSource(timeout))
            {
                return await _client.SendAsync(request, completionOption, cancellation.Token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Asks the provider for the proxy on every request, so a changed proxy applies at once.
        /// </summary>
        private sealed class ProviderProxy : IWebProxy
        {
            private readonly HttpClientWrapper _owner;

            public ProviderProxy(HttpClientWrapper owner) => _owner = owner;

            public ICredentials Credentials { get => _owner.CurrentProxy?.Credentials; set { } }

            public Uri GetProxy(Uri destination) => _owner.CurrentProxy?.GetProxy(destination) ?? destination;

            public bool IsBypassed(Uri host) => _owner.CurrentProxy?.IsBypassed(host) ?? true;
        }
    }
}
