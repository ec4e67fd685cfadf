/*
 * Wraps HttpListener as a service that accepts one HTTP request per RunMethod call, turns it into
 * a WebRequest, raises RequestReceived and passes it to the injected request handler. The
 * handler's WebResponse is then copied onto the listener response and sent. OnStart and OnStop do
 * nothing when the listener is already in the wanted state, and Dispose stops the service before
 * closing the listener. Failures seen by RunMethod are logged at Info level and not rethrown.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using PelriVel.Services;

namespace PelriVel.WebServer
{
    public sealed class WebServer : Service, IWebServer, IDisposable
    {
        public HttpListener HttpListener { get; }
        public string EndPoint { get; }
        public IWebRequestHandler RequestHandler { get; }

        public event EventHandler<WebRequest> RequestReceived;

        public WebServer(string endPoint, IWebRequestHandler appRequestHandler)
            :
            base($"WebServer {endPoint}", TimeSpan.Zero)
        {
            // Null or empty end points are rejected; a trailing slash is appended because
            // HttpListener prefixes must end with one.
            if (string.IsNullOrEmpty(endPoint))
            {
                throw new ArgumentNullException(nameof(endPoint));
            }

            if (!endPoint.EndsWith("/", StringComparison.Ordinal))
            {
                endPoint += "/";
            }

            // Replacing localhost with + turns the prefix into a wildcard that matches requests
            // for any host name on that port and path.
            EndPoint = endPoint.Replace("localhost", "+");
            RequestHandler = appRequestHandler;
            HttpListener = new HttpListener();
            HttpListener.Prefixes.Add(EndPoint);
            // Write failures to a client that has gone away are then not thrown from the output
            // stream.
            HttpListener.IgnoreWriteExceptions = true;
        }

        protected override Task OnInitialize() => Task.CompletedTask;

        protected override Task OnStart()
        {
            if (HttpListener.IsListening)
            {
                return Task.CompletedTask;
            }
            Logger.Info("Web server started");
            HttpListener.Start();
            return Task.CompletedTask;
        }

        protected override void OnStop()
        {
            if (!HttpListener.IsListening)
            {
                return;
            }

            Logger.Info("Web server stopped");
            HttpListener.Stop();
        }


        protected override async Task RunMethod()
        {
            TimeSpan timeout = TimeSpan.FromSeconds(5);

            try
            {
                HttpListenerContext context = await HttpListener.GetContextAsync().ConfigureAwait(false);
                WebRequest request = GetRequest(context.Request);

                RequestReceived?.Invoke(this, request);

                // The handler races a 5-second delay: a failure within that time reaches the catch
                // blocks below, while after it the method returns without waiting and the handler
                // finishes on its own.
                Task timeoutTask = Task.Delay(timeout);
                Task handleRequestTask = HandleRequest(request, context.Response);
                Task completedTask = await Task.WhenAny(timeoutTask, handleRequestTask).ConfigureAwait(false);
                await completedTask.ConfigureAwait(false);
            }
            catch (HttpListenerException e)
            {
                // Only the first non-empty line of the exception message is logged.
                string errorMessage = Utilities.SplitWithoutEmptyEntries(e.GetMessage(), '\n').FirstOrDefault();
                Logger.Info($"Web request handling error: {errorMessage}");
            }
            catch (Exception e)
            {
                string errorMessage = Utilities.SplitWithoutEmptyEntries(e.GetMessage(), '\n').FirstOrDefault();
                Logger.Info($"Web request unexpected error: {errorMessage}");
            }
        }

        private async Task HandleRequest(WebRequest request, HttpListenerResponse response)
        {
            WebResponse innerResponse;
            try
            {
                innerResponse = await RequestHandler.HandleRequest(request).ConfigureAwait(false);
            }
            catch
            {
                // If the handler throws, the client gets a bare 500 and the response is closed
                // before the exception is rethrown to RunMethod for logging.
                response.StatusCode = (int) HttpStatusCode.InternalServerError;
                response.Close();
                throw;
            }
            await SendResponse(innerResponse, response).ConfigureAwait(false);
        }

        /// <summary>
        /// Path and query string are passed separately; Uri.Query keeps its leading question mark.
        /// </summary>
        private WebRequest GetRequest(HttpListenerRequest request) =>
            new WebRequest(
                request.HttpMethod,
                request.Url.LocalPath,
                request.Url.Query,
                request.Headers,
                request.InputStream,
                request.Cookies);

        /// <summary>
        /// Closing the listener response sends it and keeps the connection for the next request;
        /// disposing it as well would close that connection under the next request.
        /// </summary>
        private static async Task SendResponse(WebResponse innerResponse, HttpListenerResponse response)
        {
            response.SendChunked = false;
            // The length is what remains after the stream's current position, so the content
            // stream must support Length and Position; a fresh MemoryStream sends all of its
            // bytes.
            response.ContentLength64 = innerResponse.Content.Length - innerResponse.Content.Position;
            response.StatusCode = (int) innerResponse.StatusCode;
            response.ContentType = innerResponse.ContentType;
            if (response.Headers.Get("Last-Modified") != null)
            {
                response.AddHeader("Keep-alive", "timeout=15");
            }

            // A key added with several values arrives as one comma-joined value from the
            // collection indexer.
            foreach (string headerKey in innerResponse.Headers)
            {
                string value = innerResponse.Headers[headerKey];
                response.AddHeader(headerKey, value);
            }

            await innerResponse.Content.CopyToAsync(response.OutputStream).ConfigureAwait(false);
            response.Close();
        }

        public void Dispose()
        {
            Stop();
            HttpListener.Close();
        }
    }
}
