/*
 * Encrypts responses after processing for the routes listed in Routes. Each such response gets a
 * refreshed session cookie, and its body is replaced by the session crypto engine's ciphertext.
 * The login and error handlers call EncodeResponse directly on the responses they build
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.WebServer;
using PelriVel.Webpage;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public class EncodeResponseChainHandler : IAfterWebRequestProcessedChainHandler
    {
        public IReadOnlyDictionary<string, RouteInfo> Routes { get; }

        public TimeSpan AuthTokenLifetime { get; }

        public EncodeResponseChainHandler(
            IReadOnlyDictionary<string, RouteInfo> routes,
            TimeSpan authTokenLifetime)
        {
            Routes = routes;
            AuthTokenLifetime = authTokenLifetime;
        }

        public async Task<WebRequestChainHandlerResult> TryHandle(WebRequest request, RouteInfo routeInfo, WebResponse response)
        {
            var routeKey = Utils.GetRouteKey(request);

            // Route keys not in Routes leave the response untouched and return NotHandled.
            if (Routes.ContainsKey(routeKey))
            {
                EncodeResponse(request, response);
                return WebRequestChainHandlerResult.Handled(response);
            }

            return WebRequestChainHandlerResult.NotHandled;
        }

        public virtual void EncodeResponse(WebRequest request, WebResponse response)
        {
            // Refreshing the expiry here means each encoded response extends the session by
            // AuthTokenLifetime.
            response.Headers.Add("Set-Cookie", UpdateTokenExpirationTime(request.SessionToken));

            var plainText = Utilities.AsString(response.Content);
            var encrypted = request.SessionToken.SessionCryptoEngine.Encrypt(plainText);
            // The ciphertext string is stored as UTF-8 bytes and the type becomes text/html, so
            // the original content type, for example application/json, is no longer sent.
            response.Content = new MemoryStream(Encoding.UTF8.GetBytes(encrypted));
            response.ContentType = "text/html";
        }

        public string UpdateTokenExpirationTime(WebpageSessionToken token)
        {
            if (token == null)
            {
                return null;
            }

            token.UpdateExpirationTime(AuthTokenLifetime);
            return token.GenerateCookieHeader(AuthTokenLifetime);
        }
    }
}
