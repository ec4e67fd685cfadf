/*
 * Attaches a session token to every request before processing. It uses the token named by the
 * token cookie if TokenProvider finds it, and otherwise a freshly created token with
 * AuthTokenLifetime. Later handlers rely on request.SessionToken being set here.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.WebServer;
using PelriVel.Webpage;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class SetSessionTokenChainHandler : IBeforeWebRequestProcessedChainHandler
    {
        public IWebpageTokenProvider TokenProvider { get; }

        public TimeSpan AuthTokenLifetime { get; }

        public SetSessionTokenChainHandler(IWebpageTokenProvider tokenProvider, TimeSpan authTokenLifetime)
        {
            TokenProvider = tokenProvider;
            AuthTokenLifetime = authTokenLifetime;
        }

        public Task<WebRequestChainHandlerResult> TryHandle(WebRequest request, RouteInfo routeInfo) =>
            Task.FromResult(TryHandle(request));

        public WebRequestChainHandlerResult TryHandle(WebRequest request)
        {
            // A missing cookie gives null, which is still passed to FindToken; a null lookup
            // result falls back to a new token.
            var tokenStr = request.Cookies["token"]?.Value;

            var token = TokenProvider.FindToken(tokenStr) ?? CreateSessionToken();
            request.SessionToken = token;
            return WebRequestChainHandlerResult.NotHandled;
        }

        public WebpageSessionToken CreateSessionToken()
        {
            try
            {
                return TokenProvider.CreateToken(AuthTokenLifetime);
            }
            catch (Exception ex)
            {
                var message = $"Create webpage token error: {Utilities.GetMessage(ex)}";
                // Any creation failure becomes a CryptographicException carrying only the message,
                // which CryptographicExceptionChainHandler answers with 400.
                throw new CryptographicException(message);
            }
        }
    }
}
