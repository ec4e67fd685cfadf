/*
 * Only the POST to the start-encrypted-session route is handled here, before normal request
 * processing; every other request passes on as NotHandled. The body is decrypted with the injected
 * engine and read as JSON holding a key and an IV. Each of these goes through GetByteHash, and an
 * AES engine built from the two byte results is attached to the request's session token. Any
 * exception along the way is logged and returned as a 400 response carrying the error text.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Webpage;
using PelriVel.WebServer;
using WebRequest = PelriVel.WebServer.WebRequest;
using WebResponse = PelriVel.WebServer.WebResponse;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class StartEncryptedSessionChainHandler : IBeforeWebRequestProcessedChainHandler
    {
        public IDecryptEngine RsaDecryptEngine { get; }

        public StartEncryptedSessionChainHandler(IDecryptEngine rsaDecryptEngine)
        {
            RsaDecryptEngine = rsaDecryptEngine;
        }

        /// <summary>
        /// Interface entry point: it runs the synchronous overload and wraps the result in a
        /// completed task, so no awaiting happens here, and routeInfo is ignored.
        /// </summary>
        public Task<WebRequestChainHandlerResult> TryHandle(WebRequest request, RouteInfo routeInfo)
        {
            return Task.FromResult(TryHandle(request));
        }

        public WebRequestChainHandlerResult TryHandle(WebRequest request)
        {
            var (route, _) = RouteParser.ParseRoute(request.Route);
            // The key combines method and path, so a GET to the same path produces a different key
            // and falls through as NotHandled.
            var routeKey = RouteParser.GetRouteKey(request.Method, route);

            if (routeKey == RouteParser.GetRouteKey("POST", WebpageRoutes.StartEncryptedSession))
            {
                var response = StartEncryptedSession(request);
                return WebRequestChainHandlerResult.Handled(response);
            }
            return WebRequestChainHandlerResult.NotHandled;
        }

        public WebResponse StartEncryptedSession(WebRequest request)
        {
            try
            {
                var encryptedMessage = request.Content.AsString();
                var startEncryptedSessionString = RsaDecryptEngine.Decrypt(encryptedMessage);

                var startEncryptedSessionRequest = startEncryptedSessionString.DeserializeJson<StartEncryptedSessionRequest>();
                
                // Key and IV are not used as sent; each goes through GetByteHash, so the client
                // must derive its AES parameters the same way for both sides to agree.
                var aesKey = startEncryptedSessionRequest.Key.GetByteHash();
                var aesIv = startEncryptedSessionRequest.Iv.GetByteHash();

                var aesCryptoEngine = new AesCryptoEngine(new AesConfig(aesKey, aesIv));

                // This mutates the session token carried by the request; the 200 response itself
                // has an empty body.
                request.SessionToken.SetupEncryption(aesCryptoEngine);

                return new WebResponse(HttpStatusCode.OK, "", null, "text/html");
            }
            catch (Exception ex)
            {
                // Decryption failures, malformed JSON, or a missing Key or Iv all land here and
                // become one 400 response.
                var errorMessage = "Start encryption session error: " + ex.GetMessage();
                Logger.Info(errorMessage);
                return new WebResponse(HttpStatusCode.BadRequest, errorMessage, null, "application/json");
            }
        }
    }
}
