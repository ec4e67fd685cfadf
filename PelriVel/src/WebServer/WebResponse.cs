/*
 * Holds the status, body stream, content type and headers that the web server writes back to the
 * client, with implicit conversions so handlers can return a plain string or a status code.
 */
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace PelriVel.WebServer
{
    public sealed class WebResponse
    {
        public System.Net.HttpStatusCode StatusCode { get; set; }
        public Stream Content { get; set; }
        public string ContentType { get; set; }
        public NameValueCollection Headers { get; }

        /// <summary>
        /// Encodes the text as UTF-8 into a new MemoryStream positioned at 0 and defaults the
        /// content type to JSON; a null string fails in the encoding call.
        /// </summary>
        public WebResponse(
            System.Net.HttpStatusCode statusCode,
            string response,
            NameValueCollection headers = null,
            string contentType = "application/json")
            :
            this(statusCode, new MemoryStream(Encoding.UTF8.GetBytes(response)), headers, contentType)
        {
        }

        public WebResponse(
            System.Net.HttpStatusCode statusCode,
            Stream content,
            NameValueCollection headers = null,
            string contentType = "application/octet-stream")
        {
            StatusCode = statusCode;
            Content = content;
            ContentType = contentType;
            // Headers is never null, so callers can add to it directly.
            Headers = headers ?? new NameValueCollection();
        }

        public static implicit operator WebResponse(string response)
        {
            return new WebResponse(System.Net.HttpStatusCode.OK, response);
        }

        public static implicit operator WebResponse(System.Net.HttpStatusCode statusCode)
        {
            return new WebResponse(statusCode, "");
        }
    }
}
