/*
 * Builds the settings webpage's request pipeline and serves requests that match no route. The
 * constructor shares one response encoder among the login handler, the after-processing step and
 * every error handler. It hands a generic WebRequestHandler an ordered list of before handlers
 * covering core connection, session token, auth token, root route, encrypted session, validation,
 * decoding, login and authorization. Unmatched routes go to HandleNotFoundRouteRequest, which
 * reruns several of the same handler instances and then falls back to static files. Construction
 * also marks the key script and the root HTML pages as not cacheable.
 */
using PelriVel;
using PelriVel.Webpage;
using PelriVel.WebServer;
using PelriVel.WebServer.WebRequestChainHandlers;
using SettingsWebServer.WebRequestChainHandlers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace SettingsWebServer
{
    public class WebpageRequestHandler : IWebpageRequestHandler
    {

        public ICoreStatusProvider CoreStatusProvider { get; }
        public IDecryptEngine RsaDecryptEngine { get; }
        public IWebpageTokenProvider TokenProvider { get; }
        public ILoginTimeoutProvider LoginTimeoutProvider { get; }
        public IActivationStatusProvider ActivationStatusProvider { get; }
        public IWebpageLoginLinkProvider WebpageLoginLinkProvider { get; }
        public IReadOnlyDictionary<string, RouteInfo> Routes { get; }
        public IStaticContentHandler StaticContentHandler { get; }
        public IDeviceTypeProvider DeviceTypeProvider { get; }
        public IRsaKeyManager RsaKeyManager { get; }
        public IWebpageAuthTokenHandler WebpageAuthTokenHandler { get; }
        public TimeSpan AuthTokenLifetime { get; }
        public WebRequestHandler RequestHandler { get; }


        /// <summary>
        /// Kept as properties so HandleNotFoundRouteRequest can call these same instances outside
        /// the chain.
        /// </summary>
        public StartEncryptedSessionChainHandler StartEncryptedSessionChainHandler { get; }
        public SetSessionTokenChainHandler SetSessionTokenChainHandler { get; }
        public LoginRequestChainHandler LoginRequestChainHandler { get; }
        public RootRouteChainHandler RootRouteChainHandler { get; }
        public HandleAuthTokenChainHandler HandleAuthTokenChainHandler { get; }

        public WebpageRequestHandler(
            ICoreStatusProvider coreStatusProvider,
            IDecryptEngine rsaDecryptEngine,
            IWebpageTokenProvider tokenProvider,
            ILoginTimeoutProvider loginTimeoutProvider,
            IActivationStatusProvider activationStatusProvider,
            IWebpageLoginLinkProvider webpageLoginLinkProvider,
            IReadOnlyDictionary<string, RouteInfo> routes,
            IStaticContentHandler staticContentHandler,
            IDeviceTypeProvider deviceTypeProvider,
            IRsaKeyManager rsaKeyManager,
            IWebpageAuthTokenHandler webpageAuthTokenHandler,
            WebpageRequestHandlerConfig config)
        {
            Routes = routes;
            RsaKeyManager = rsaKeyManager;
            TokenProvider = tokenProvider;
            CoreStatusProvider = coreStatusProvider;
            RsaDecryptEngine = rsaDecryptEngine;
            DeviceTypeProvider = deviceTypeProvider;
            LoginTimeoutProvider = loginTimeoutProvider;
            StaticContentHandler = staticContentHandler;
            WebpageAuthTokenHandler = webpageAuthTokenHandler;
            ActivationStatusProvider = activationStatusProvider;
            WebpageLoginLinkProvider = webpageLoginLinkProvider;
            AuthTokenLifetime = config.AuthTokenLifetime;

            // One encoder instance is shared by the login handler, the after handlers and all
            // error handlers, so normal, login and error responses are encoded with the same
            // routes and token lifetime.
            var encodeResponseChainHandler = new EncodeResponseChainHandler(
                Routes,
                AuthTokenLifetime
                );

            StartEncryptedSessionChainHandler = new StartEncryptedSessionChainHandler(rsaDecryptEngine);
            SetSessionTokenChainHandler = new SetSessionTokenChainHandler(tokenProvider, AuthTokenLifetime);
            RootRouteChainHandler = new RootRouteChainHandler(
                activationStatusProvider,
                deviceTypeProvider,
                HandleNotFoundRouteRequest
                );

            HandleAuthTokenChainHandler = new HandleAuthTokenChainHandler(webpageAuthTokenHandler);

            LoginRequestChainHandler = new LoginRequestChainHandler(
                tokenProvider,
                loginTimeoutProvider,
                webpageAuthTokenHandler,
                webpageLoginLinkProvider,
                encodeResponseChainHandler
                );

            // The array fixes the order given to the chain. The session and auth token handlers
            // come before session validation and decoding, and the authorization check comes last,
            // after the login handler.
            IBeforeWebRequestProcessedChainHandler[] beforeHandlers = 
                new IBeforeWebRequestProcessedChainHandler[]
                {
                    new CoreConnectedChainHandler(coreStatusProvider),
                    SetSessionTokenChainHandler,
                    HandleAuthTokenChainHandler,
                    RootRouteChainHandler,
                    StartEncryptedSessionChainHandler,
                    new ValidateSessionTokenChainHandler(),
                    new DecodeRequestChainHandler(),
                    LoginRequestChainHandler,
                    new ValidateAuthorizationChainHandler(activationStatusProvider)
                };

            IAfterWebRequestProcessedChainHandler[] afterHandlers =
                new IAfterWebRequestProcessedChainHandler[]
                {
                    encodeResponseChainHandler
                };

            // Each error handler receives the shared encoder, and the unknown-error handler sits
            // at the end of the list.
            IWebRequestProcessingErrorChainHandler[] errorHandlers =
                new IWebRequestProcessingErrorChainHandler[]
                {
                    new CryptographicExceptionChainHandler(encodeResponseChainHandler),
                    new WebpageJsonParseErrorChainHandler(encodeResponseChainHandler),
                    new WebpageErrorResultExceptionChainHandler(encodeResponseChainHandler),
                    new WebpageCoreErrorChainHandler(encodeResponseChainHandler),
                    new WebpageArgumentErrorChainHandler(encodeResponseChainHandler),
                    new WebpageHttpRequestExceptionChainHandler(encodeResponseChainHandler),
                    new WebpageUnknownErrorChainHandler(encodeResponseChainHandler)
                };

            RequestHandler = new WebRequestHandler(
                serverName: "Webpage",
                routes: routes,
                beforeRequestProcessedHandlers: beforeHandlers,
                afterRequestProcessedHandlers: afterHandlers,
                requestProcessingErrorHandlers: errorHandlers
            )
            {
                RouteNotFoundFunction = HandleNotFoundRouteRequest
            };

            // Runs after the handlers are built. Each step logs and swallows its own failure, so a
            // missing file never stops construction.
            DoNotCacheKeyFile();
            DoNotCacheRootHtmlFile();
        }

        private void DoNotCacheKeyFile()
        {
            try
            {
                // An exception from GetJsKeyPath or DoNotCache is only logged.
                StaticContentHandler.DoNotCache(RsaKeyManager.GetJsKeyPath());
            }
            catch (Exception)
            {
                Logger.Error("Can't find JS key file");
            }
        }

        private void DoNotCacheRootHtmlFile()
        {
            try
            {
                // The login page and both index pages are resolved against the static content base
                // directory. Because the loop sits inside the try, one failure skips the remaining
                // files.
                string[] rootHtmlFiles = {
                    "login.html",
                    "index.html",
                    "mb-index.html"
                };

                foreach (var rootHtmlFile in rootHtmlFiles)
                {
                    string path = Path.Combine(StaticContentHandler.BaseDirectory, rootHtmlFile);
                    StaticContentHandler.DoNotCache(path);
                }
            }
            catch (Exception)
            {
                Logger.Error("Not caching root html files setup failed");
            }
        }

        public Task<WebResponse> HandleRequest(WebRequest request)
        {
            return RequestHandler.HandleRequest(request);
        }

        /// <summary>
        /// Repeats part of the chain for requests that matched no route. It sets up session and
        /// auth tokens and discards those two results. The root route and encrypted session start
        /// get to answer first; otherwise a static file is served.
        /// </summary>
        private async Task<WebResponse> HandleNotFoundRouteRequest(WebRequest request)
        {
            SetSessionTokenChainHandler.TryHandle(request);
            HandleAuthTokenChainHandler.TryHandle(request);

            WebRequestChainHandlerResult rootRouteHandleResult = await RootRouteChainHandler.TryHandle(request)
                .ConfigureAwait(false);
            if (rootRouteHandleResult.IsHandled)
            {
                return rootRouteHandleResult.Response;
            }

            WebRequestChainHandlerResult startSessionResult = StartEncryptedSessionChainHandler.TryHandle(request);
            if (startSessionResult.IsHandled)
            {
                return startSessionResult.Response;
            }

            // Static content needs a session token, because the response below sets its cookie;
            // without one an ErrorResultException is thrown.
            if (request.SessionToken == null)
            {
                throw new ErrorResultException("Can't serve static content request: session token can't be null");
            }

            WebResponse response = await StaticContentHandler.HandleRequest(request).ConfigureAwait(false);
            // When the file is missing, the route is rewritten to the page-not-found view and
            // served again. The status is then forced back to 404, so the client still sees not
            // found.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                request.Route = ViewRoutes.PageNotFound;
                response = await StaticContentHandler.HandleRequest(request).ConfigureAwait(false);
                response.StatusCode = System.Net.HttpStatusCode.NotFound;
            }
            // Every static response, the not-found page included, refreshes the session cookie
            // with the auth token lifetime.
            string cookie = request.SessionToken.GenerateCookieHeader(AuthTokenLifetime);
            response.Headers.Add("Set-Cookie", cookie);
            return response;
        }
    }
}
