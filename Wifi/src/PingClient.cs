/*
 * Checks reachability with an HTTP GET that completes once the headers are read. Any response with
 * a non-zero status counts as success, including error statuses, and any exception, such as a
 * timeout or DNS failure, gives false.
 */
using System;
using System.Threading.Tasks;
using HttpClientWrapper;
using PelriVel;
using PelriVel.Wifi;

namespace Wifi
{
    public class PingClient : IPingClient
    {
        public IHttpClient HttpClient { get; }

        public PingClient(IHttpClient httpClient)
        {
            HttpClient = httpClient;
        }

        public async Task<bool> HttpPing(string address, TimeSpan timeout)
        {
            try
            {
                using (var response = await HttpClient.GetAsync(address, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, timeout).ConfigureAwait(false))
                {
                    // A 404 or 500 still returns true; only a failure to get a response counts as
                    // unreachable.
                    return response.StatusCode != 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
