namespace PelriVel.WebServer
{
    /// <summary>
    /// An error chain handler's outcome, with a message for the request log.
    /// </summary>
    public sealed class WebRequestErrorChainHandlerResult
    {
        /// <summary>
        /// This one instance is shared, with a null Response and a null Message; WebRequestHandler
        /// reads them only when IsHandled is true.
        /// </summary>
        public static WebRequestErrorChainHandlerResult NotHandled { get; } = new WebRequestErrorChainHandlerResult(false, null, null);

        public bool IsHandled { get; }
        public WebResponse Response { get; }
        public string Message { get; }

        private WebRequestErrorChainHandlerResult(bool isHandled, WebResponse response, string message)
        {
            IsHandled = isHandled;
            Response = response;
            Message = message;
        }

        /// <summary>
        /// Message defaults to null and is passed on as it is to the request log.
        /// </summary>
        public static WebRequestErrorChainHandlerResult Handled(WebResponse response, string message = null) =>
            new WebRequestErrorChainHandlerResult(true, response, message);
    }
}
