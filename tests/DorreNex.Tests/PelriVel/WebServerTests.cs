using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Platform;
using PelriVel.WebServer;
using PelriVel.WebServer.WebRequestChainHandlers;
using Xunit;
using WebRequest = PelriVel.WebServer.WebRequest;
using WebResponse = PelriVel.WebServer.WebResponse;

namespace DorreNex.Tests
{
    /// <summary>
    /// The web server the settings page and the app API share: routes, the three chains and
    /// static files.
    /// </summary>
    public sealed class WebServerTests
    {
        /// <summary>
        /// Stamps every response with the route's RequireAuth and returns NotHandled. This shows
        /// the after-chain ran and for which route.
        /// </summary>
        private sealed class MarkResponseChainHandler : IAfterWebRequestProcessedChainHandler
        {
            public Task<WebRequestChainHandlerResult> TryHandle(WebRequest request, RouteInfo routeInfo, WebResponse response)
            {
                response.Headers.Add("X-After", routeInfo.RequireAuth.ToString());
                return Task.FromResult(WebRequestChainHandlerResult.NotHandled);
            }
        }

        [Fact]
        public async Task ServerAnswersRoutesThroughChainsAndServesFiles()
        {
            string baseDirectory = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(baseDirectory, "index.html"), "<p>page</p>");
            // The request below uses "/OnlineLogs", so the key lookup must ignore case and the
            // leading slash. The first route needs auth and the second does not.
            var routes = new Dictionary<string, RouteInfo>
            {
                // Registered as the app routes are, looked up by the request path.
                [RouteParser.GetRouteKey("POST", "onlinelogs")] = new RouteInfo(
                    r => Task.FromResult<WebResponse>(r.GetJsonField<string>("name") + r.GetQueryVariable("size", true)), true),
                [RouteParser.GetRouteKey("GET", "/fail")] = new RouteInfo(r => throw new CoreException("no core"), false),
            };
            // A CoreException from /fail must be answered by CoreErrorChainHandler. The test
            // expects 500 with "10000" in the body.
            var handler = new WebRequestHandler(
                "Test",
                routes,
                new IBeforeWebRequestProcessedChainHandler[] { new AppAuthTokenChainHandler(new TokenHandler("secret")) },
                new IAfterWebRequestProcessedChainHandler[] { new MarkResponseChainHandler() },
                new IWebRequestProcessingErrorChainHandler[] { new CoreErrorChainHandler(), new UnknownErrorChainHandler() });
            // Paths that match no route fall through to files under baseDirectory. A missing file
            // gives 404.
            handler.RouteNotFoundFunction = new StaticContentHandler(baseDirectory).HandleRequest;

            // Port 0 lets the system pick a free port. The listener is stopped so the server can
            // bind it, and another process may take it in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using var server = new PelriVel.WebServer.WebServer($"http://127.0.0.1:{port}/", handler);
            await server.Initialize();
            await server.Start();
            using var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };

            // Without the km-device-auth header, the before-chain answers 401 and the route never
            // runs.
            var denied = await client.PostAsync("/OnlineLogs", new StringContent("{\"name\":\"logs\"}"));
            Assert.Equal(HttpStatusCode.Unauthorized, denied.StatusCode);

            var request = new HttpRequestMessage(HttpMethod.Post, "/OnlineLogs?size=5") { Content = new StringContent("{\"name\":\"logs\"}") };
            request.Headers.Add("km-device-auth", "secret");
            var answered = await client.SendAsync(request);
            Assert.Equal(HttpStatusCode.OK, answered.StatusCode);
            Assert.Equal("logs5", await answered.Content.ReadAsStringAsync());
            // "True" is the RequireAuth of the onlinelogs route, which shows the after-chain ran
            // on this answered request.
            Assert.Equal("True", Assert.Single(answered.Headers.GetValues("X-After")));

            var failed = await client.GetAsync("/fail");
            Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
            Assert.Contains("10000", await failed.Content.ReadAsStringAsync());

            var page = await client.GetAsync("/index.html");
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Equal("<p>page</p>", await page.Content.ReadAsStringAsync());
            Assert.Equal("text/html", page.Content.Headers.ContentType.MediaType);
            // Static files are served with a Cache-Control header.
            Assert.NotNull(page.Headers.CacheControl);

            var missing = await client.GetAsync("/missing.html");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        }
    }
}
