/*
 * Dispatches one request through three ordered handler chains around the matching route handler.
 * The route is looked up by a key built from the method and the route path, and a miss goes to
 * RouteNotFoundFunction. Otherwise before-handlers may answer first, the route handler produces a
 * response, after-handlers may replace it, and any exception from these steps is offered to the
 * error handlers. In each chain the first handler reporting IsHandled wins and later ones are
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelriVel.WebServer
{
    public sealed class WebRequestHandler : IWebRequestHandler
    {
        public string ServerName { get; }
        public IReadOnlyDictionary<string, RouteInfo> Routes { get; }
        public IReadOnlyList<IBeforeWebRequestProcessedChainHandler> BeforeRequestProcessedHandlers { get; }
        public IReadOnlyList<IAfterWebRequestProcessedChainHandler> AfterRequestProcessedHandlers { get; }
        public IReadOnlyList<IWebRequestProcessingErrorChainHandler> RequestProcessingErrorHandlers { get; }

        /// <summary>
        /// Settable so callers can replace the 404 behaviour; HandleRequest does not log on this
        /// path, so a replacement has to log itself if logging is wanted.
        /// </summary>
        public Func<WebRequest, Task<WebResponse>> RouteNotFoundFunction
        {
            get;
            set;
        }

        public WebRequestHandler(
            string serverName,
            IReadOnlyDictionary<string, RouteInfo> routes,
            IReadOnlyList<IBeforeWebRequestProcessedChainHandler> beforeRequestProcessedHandlers = null,
            IReadOnlyList<IAfterWebRequestProcessedChainHandler> afterRequestProcessedHandlers = null,
            IReadOnlyList<IWebRequestProcessingErrorChainHandler> requestProcessingErrorHandlers = null)
        {
            Routes = routes;
            ServerName = serverName;
            RouteNotFoundFunction = DefaultRouteNotFoundFunction;

            // Missing handler lists become empty arrays, so the chain loops never meet null.
            AfterRequestProcessedHandlers = afterRequestProcessedHandlers ?? Array.Empty<IAfterWebRequestProcessedChainHandler>();
            BeforeRequestProcessedHandlers =  beforeRequestProcessedHandlers ?? Array.Empty<IBeforeWebRequestProcessedChainHandler>();
            RequestProcessingErrorHandlers = requestProcessingErrorHandlers ?? Array.Empty<IWebRequestProcessingErrorChainHandler>();
        }

        public async Task<WebResponse> HandleRequest(WebRequest request)
        {
            try
            {
                (string route, _) = RouteParser.ParseRoute(request.Route);
                // Only the path from the parsed route goes into the key together with the method;
                // the discarded second element of the parse is not used.
                string routeKey = RouteParser.GetRouteKey(request.Method, route);

                bool isRouteParsed = this.Routes.TryGetValue(routeKey, out RouteInfo routeInfo);
                if (!isRouteParsed)
                {
                    // Exceptions from the not-found function also land in the catch block and the
                    // error chain.
                    return await RouteNotFoundFunction.Invoke(request).ConfigureAwait(false);
                }

                WebRequestChainHandlerResult result = await TryHandleRequestBeforeProcessing(request, routeInfo).ConfigureAwait(false);
                if (result.IsHandled)
                {
                    // A before-handler's response skips both the route handler and the after
                    // chain.
                    WebServerUtils.LogRequest(ServerName, request, result.Response.StatusCode);
                    return result.Response;
                }

                WebResponse response = await routeInfo.RouteHandler.Invoke(request).ConfigureAwait(false);

                // After-handlers see the route's response and may swap in their own; otherwise the
                // original is returned.
                result = await TryHandleRequestAfterProcessing(request, routeInfo, response).ConfigureAwait(false);
                if (result.IsHandled)
                {
                    response = result.Response;
                }

                WebServerUtils.LogRequest(ServerName, request, response.StatusCode);
                return response;
            }
            catch (Exception ex)
            {
                // Error handlers run in list order, so one that matches any exception, placed
                // early, hides the more specific ones after it.
                WebRequestErrorChainHandlerResult result = await TryHandleError(request, ex).ConfigureAwait(false);
                if (result.IsHandled)
                {
                    WebServerUtils.LogRequest(ServerName, request, result.Response.StatusCode, result.Message);
                    return result.Response;
                }

                // With no handler taking the exception, it is rethrown to the caller with its
                // stack intact.
                throw;
            }
        }

        public async Task<WebResponse> DefaultRouteNotFoundFunction(WebRequest request)
        {
            var responseStatus = System.Net.HttpStatusCode.NotFound;

            WebServerUtils.LogRequest(ServerName, request, responseStatus, "Route is not found");
            // The status code converts implicitly to a WebResponse with an empty body.
            return responseStatus;
        }

        private async Task<WebRequestChainHandlerResult> TryHandleRequestBeforeProcessing(WebRequest request, RouteInfo routeInfo)
        {
            // Handlers are awaited one at a time in list order; the first IsHandled result ends
            // the loop.
            foreach (IBeforeWebRequestProcessedChainHandler requestHandler in BeforeRequestProcessedHandlers)
            {
                WebRequestChainHandlerResult result = await requestHandler.TryHandle(request, routeInfo).ConfigureAwait(false);
                if (result.IsHandled)
                {
                    return result;
                }
            }

            return WebRequestChainHandlerResult.NotHandled;
        }

        private async Task<WebRequestChainHandlerResult> TryHandleRequestAfterProcessing(WebRequest request, RouteInfo routeInfo, WebResponse response)
        {
            foreach (IAfterWebRequestProcessedChainHandler requestHandler in AfterRequestProcessedHandlers)
            {
                WebRequestChainHandlerResult result = await requestHandler.TryHandle(request, routeInfo, response).ConfigureAwait(false);
                if (result.IsHandled)
                {
                    return result;
                }
            }

            return WebRequestChainHandlerResult.NotHandled;
        }

        private async Task<WebRequestErrorChainHandlerResult> TryHandleError(WebRequest request, Exception exception)
        {
            foreach (IWebRequestProcessingErrorChainHandler requestHandler in RequestProcessingErrorHandlers)
            {
                WebRequestErrorChainHandlerResult result = await requestHandler.TryHandle(request, exception).ConfigureAwait(false);
                if (result.IsHandled)
                {
                    return result;
                }
            }

            return WebRequestErrorChainHandlerResult.NotHandled;
        }
    }
}
