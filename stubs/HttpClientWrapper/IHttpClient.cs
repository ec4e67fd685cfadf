// Stand-in for the HttpClientWrapper library (not served), written from its callers:
// HTTP requests with a timeout and extra header tuples each, over System.Net.Http.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace HttpClientWrapper
{
    public interface IHttpClient
    {
        Task<HttpResponseMessage> GetAsync(string uri, HttpCompletionOption completionOption);

        Task<HttpResponseMessage> GetAsync(string uri, TimeSpan timeout, params (string name, string value)[] headers);

        Task<HttpResponseMessage> GetAsync(string uri, HttpCompletionOption completionOption, TimeSpan timeout, params (string name, string value)[] headers);

        Task<HttpResponseMessage> PostAsync(string uri, TimeSpan timeout, params (string name, string value)[] headers);

        Task<HttpResponseMessage> PostAsync(string uri, HttpCompletionOption completionOption, HttpContent content, TimeSpan timeout, params (string name, string value)[] headers);

        Task<HttpResponseMessage> PutAsync(string uri, HttpCompletionOption completionOption, HttpContent content, TimeSpan timeout, params (string name, string value)[] headers);

        Task<HttpResponseMessage> DeleteAsync(string uri, TimeSpan timeout, params (string name, string value)[] headers);

        Task<HttpResponseMessage> DeleteAsync(string uri, HttpCompletionOption completionOption, HttpContent content, TimeSpan timeout, params (string name, string value)[] headers);
    }
}
