/*
 * Handles POST /log-in requests by checking the PIN from the JSON body against
 * IWebpageTokenProvider and a lockout timeout from ILoginTimeoutProvider. On success the session
 * token is authorized and the client gets a redirect URL; on failure it gets the current lock
 * timeout. Both answers are encrypted through EncodeResponseChainHandler. An unexpected exception
 * becomes an unencrypted 500 response carrying the exception text. Every other route passes
 * through with NotHandled.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.WebServer;
using PelriVel.Webpage;
using WebRequest = PelriVel.WebServer.WebRequest;
using WebResponse = PelriVel.WebServer.WebResponse;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class LoginRequestChainHandler : IBeforeWebRequestProcessedChainHandler
    {
        public IWebpageTokenProvider TokenProvider { get; }

        public ILoginTimeoutProvider LoginTimeoutProvider { get; }

        public IWebpageAuthTokenHandler WebpageAuthTokenHandler { get; }

        public IWebpageLoginLinkProvider WebpageLoginLinkProvider { get; }

        public EncodeResponseChainHandler EncodeResponseChainHandler { get; }

        public LoginRequestChainHandler(
            IWebpageTokenProvider tokenProvider,
            ILoginTimeoutProvider loginTimeoutProvider,
            IWebpageAuthTokenHandler webpageAuthTokenHandler,
            IWebpageLoginLinkProvider webpageLoginLinkProvider,
            EncodeResponseChainHandler encodeResponseChainHandler)
        {
            TokenProvider = tokenProvider;
            LoginTimeoutProvider = loginTimeoutProvider;
            WebpageAuthTokenHandler = webpageAuthTokenHandler;
            WebpageLoginLinkProvider = webpageLoginLinkProvider;
            EncodeResponseChainHandler = encodeResponseChainHandler;
        }

        public async Task<WebRequestChainHandlerResult> TryHandle(WebRequest request, RouteInfo routeInfo)
        {
            var routeKey = Utils.GetRouteKey(request);

            // Full route keys are compared, so a GET to /log-in or any other path is ignored here.
            if (routeKey != RouteParser.GetRouteKey("POST", "/log-in"))
            {
                return WebRequestChainHandlerResult.NotHandled;
            }

            try
            {
                string pin = request.GetJsonField<string>("PIN");
                var result = Login(pin);
                if (result.IsError)
                {
                    // This is read after Login has run, so it reflects whatever state LoginFail
                    // left after this attempt. It is sent as whole milliseconds: a 30 second lock
                    // becomes LockTimeout 30000.
                    var loginUnlockTimeout = LoginTimeoutProvider.GetCurrentTimeout();

                    // make error response
                    var errorResponse = (WebResponse)Utilities.SerializeJson(new
                    {
                        LockTimeout = (int)loginUnlockTimeout.TotalMilliseconds,
                    });

                    EncodeResponseChainHandler.EncodeResponse(request, errorResponse);
                    return WebRequestChainHandlerResult.Handled(errorResponse);
                }

                // Authorization is stored on the session token, which RootRouteChainHandler later
                // checks to choose between the login and index pages.
                request.SessionToken.Authorize();
                var json = Utilities.SerializeJson(new
                {
                   RedirectUrl = WebpageLoginLinkProvider.GetLoginSuccessLink(),
                });

                var response = new WebResponse(
                    HttpStatusCode.OK,
                    json,
                    null,
                    "application/json");

                EncodeResponseChainHandler.EncodeResponse(request, response);
                return WebRequestChainHandlerResult.Handled(response);
            }
            catch (Exception ex)
            {
                // The exception's full text, including its stack trace, goes into both the log and
                // the response body.
                var message = $"Login error: {ex}";
                Logger.Warn(message);
                var response = new WebResponse(
                    HttpStatusCode.InternalServerError,
                    message,
                    null,
                    "application/json");

                return WebRequestChainHandlerResult.Handled(response);
            }
        }

        /// <summary>
        /// Returns a failed Result with 401 while a lockout is active or when the credentials are
        /// wrong, and Ok otherwise. Only the wrong-credential path calls LoginFail, so attempts
        /// made during a lockout don't themselves report a failure.
        /// </summary>
        public Result Login(string password)
        {
            var timeout = LoginTimeoutProvider.GetCurrentTimeout();

            if(timeout > TimeSpan.Zero)
            {
                var message = $"Log attempt blocked: timeout is {timeout}";
                Logger.Debug(message);
                return Result.Fail((int)HttpStatusCode.Unauthorized, message);
            }

            // check credentials
            if (!TokenProvider.AreCredentialsOk(password))
            {
                string message = "Login attempt fail";
                Logger.Debug(message);

                LoginTimeoutProvider.LoginFail();

                return Result.Fail((int)HttpStatusCode.Unauthorized, message);
            }

            // This is reported only after both the lockout check and the credential check have
            // passed.
            LoginTimeoutProvider.SuccessfulLogin();

            Logger.Debug("Login attempt ok");
            return Result.Ok();
        }
    }
}
