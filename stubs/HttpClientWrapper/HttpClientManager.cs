// Stand-in for the HttpClientWrapper library (not served), written from its callers:
// hands out clients; this stand-in always works over System.Net.Http, never over curl.
namespace HttpClientWrapper
{
    public static class HttpClientManager
    {
        public static bool IsCurlPreferred => false;

        /// <summary>
        /// With a null provider the client follows the one set by HttpClientWrapper.SetProxySettingsProvider.
        /// </summary>
        public static IHttpClient GetClient(IProxySettingsProvider proxySettingsProvider) => new HttpClientWrapper(proxySettingsProvider);
    }
}
