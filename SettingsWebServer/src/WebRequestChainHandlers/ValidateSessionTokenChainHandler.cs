/*
 * Each request passing through this handler must carry a session token that exists, has not
 * expired and is encrypted. Otherwise it is answered with status 422 and the failure message as
 * its body.
 */
using System.Net;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Webpage;
using PelriVel.WebServer;
using WebRequest = PelriVel.WebServer.WebRequest;
using WebResponse = PelriVel.WebServer.WebResponse;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class ValidateSessionTokenChainHandler : IBeforeWebRequestProcessedChainHandler
    {
        public async Task<WebRequestChainHandlerResult> TryHandle(WebRequest request, RouteInfo routeInfo)
        {
            var result = ValidateSessionToken(request.SessionToken);

            if (result.IsError)
            {
                var response = new WebResponse((HttpStatusCode)422, result.Error.Message, null, "application/json");
                return WebRequestChainHandlerResult.Handled(response);
            }
            
            return WebRequestChainHandlerResult.NotHandled;
        }

        /// <summary>
        /// Checks run in order, and the first failure wins. All three use code 1001, so only the
        /// message tells them apart. For example, a null token returns "Can't find session token"
        /// without reaching the expiry check.
        /// </summary>
        public static Result ValidateSessionToken(WebpageSessionToken sessionToken)
        {
            if (sessionToken == null)
            {
                return Result.Fail(1001, "Can't find session token");
            }

            // The comparison is strict, so a token whose expiration time equals the current UTC
            // time still passes.
            if (Utilities.UtcTime > sessionToken.ExpirationTime)
            {
                return Result.Fail(1001, "Session token is expired");
            }
            
            if (sessionToken.IsEncrypted == false)
            {
                return Result.Fail(1001, "Session is not encrypted");
            }
            
            return Result.Ok();
        }
    }
}
