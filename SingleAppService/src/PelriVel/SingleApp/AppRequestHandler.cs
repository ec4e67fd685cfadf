/*
 * Adapts the generic WebRequestHandler into an IWebRequestHandler named "App" over the given
 * routes, and HandleRequest only delegates to it. Its pre-processing handlers, listed in order,
 * are a core-connection check and then an app auth token check. Processing errors go to a list of
 * error handlers that ends with an unknown-error handler.
 */
using PelriVel.WebServer;
using PelriVel.WebServer.WebRequestChainHandlers;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelriVel.CustomCms;

namespace PelriVel.SingleApp
{
    public class AppRequestHandler : IWebRequestHandler
    {
        public WebRequestHandler RequestHandler { get; }
        public ICoreStatusProvider CoreStatusProvider { get; }

        public AppRequestHandler(ITokenHandler tokenHandler, ICoreStatusProvider coreStatusProvider, IReadOnlyDictionary<string, RouteInfo> routes)
        {
            CoreStatusProvider = coreStatusProvider;
            var beforeWebRequestProcessedChainHandlers = new IBeforeWebRequestProcessedChainHandler[]
            {
                new CoreConnectedChainHandler(coreStatusProvider),
                new AppAuthTokenChainHandler(tokenHandler),
            };
            var webRequestProcessingErrorChainHandlers = new IWebRequestProcessingErrorChainHandler[]
            {
                new JsonParseErrorChainHandler(),
                new ErrorResultExceptionChainHandler(),
                new CoreErrorChainHandler(),
                new ArgumentErrorChainHandler(),
                new HttpRequestExceptionChainHandler(),
                new UnknownErrorChainHandler(),
            };
            // Nothing is passed for the third handler slot between the pre-processing and error
            // handlers.
            RequestHandler = new WebRequestHandler("App", routes,
                                                   beforeWebRequestProcessedChainHandlers,
                                                   null,
                                                   webRequestProcessingErrorChainHandlers);
        }

        public Task<WebResponse> HandleRequest(WebRequest request)
        {
            return RequestHandler.HandleRequest(request);
        }
    }
}
