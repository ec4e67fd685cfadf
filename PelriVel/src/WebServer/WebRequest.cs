using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json.Linq;
using PelriVel.Webpage;

namespace PelriVel.WebServer
{
    /// <summary>
    /// Incoming request: method, path, query, headers, cookies and the body, which is buffered so
    /// that chain handlers and the route handler can each read it.
    /// </summary>
    public sealed class WebRequest
    {
        private byte[] _content;

        public string Method { get; }
        public string Route { get; set; }
        public string Query { get; }
        public NameValueCollection Headers { get; }
        public CookieCollection Cookies { get; }

        /// <summary>
        /// Set by the webpage chain from the "token" cookie.
        /// </summary>
        public WebpageSessionToken SessionToken { get; set; }

        /// <summary>
        /// Each read gives a new stream over the buffered body, since Utilities.AsString disposes
        /// the stream it reads.
        /// </summary>
        public Stream Content
        {
            get => new MemoryStream(_content, false);
            set => _content = ReadAll(value);
        }

        public WebRequest(
            string method,
            string route,
            string query,
            NameValueCollection headers,
            Stream content,
            CookieCollection cookies = null)
        {
            Method = method;
            Route = route;
            Query = query;
            Headers = headers ?? new NameValueCollection();
            Content = content;
            Cookies = cookies ?? new CookieCollection();
        }

        /// <summary>
        /// An absent variable gives null when it is optional and an ArgumentException otherwise.
        /// </summary>
        public string GetQueryVariable(string name, bool isOptional)
        {
            string value = GetRawQueryVariable(name, isOptional);
            return value == null ? null : HttpUtility.UrlDecode(value);
        }

        /// <summary>
        /// The list comes comma separated, each item URL-encoded.
        /// </summary>
        public string[] GetQueryList(string name, bool isOptional)
        {
            string value = GetRawQueryVariable(name, isOptional);
            return value?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(HttpUtility.UrlDecode)
                .ToArray();
        }

        public T GetJsonField<T>(string name)
        {
            JToken field = JObject.Parse(Content.AsString())[name];
            if (field == null)
            {
                throw new ArgumentException($"Field '{name}' is not found");
            }

            return field.ToObject<T>();
        }

        /// <summary>
        /// An empty body gives the default value when it is optional and an ArgumentException
        /// otherwise.
        /// </summary>
        public T DeserializeBody<T>(bool isOptional = false)
        {
            string json = Content.AsString();
            if (string.IsNullOrWhiteSpace(json))
            {
                return isOptional ? default(T) : throw new ArgumentException("Request body is empty");
            }

            return Utilities.DeserializeJson<T>(json);
        }

        private string GetRawQueryVariable(string name, bool isOptional)
        {
            string value = (Query ?? "").TrimStart('?')
                .Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => HttpUtility.UrlDecode(p[0]) == name)
                .Select(p => p.Length > 1 ? p[1] : "")
                .FirstOrDefault();

            if (value == null && !isOptional)
            {
                throw new ArgumentException($"Query variable '{name}' is not found");
            }

            return value;
        }

        private static byte[] ReadAll(Stream stream)
        {
            if (stream == null)
            {
                return Array.Empty<byte>();
            }

            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
