namespace PelriVel.WebServer
{
    /// <summary>
    /// A chain handler's outcome: not handled, or handled with the response to send.
    /// </summary>
    public sealed class WebRequestChainHandlerResult
    {
        public static WebRequestChainHandlerResult NotHandled { get; } = new WebRequestChainHandlerResult(false, null);

        public bool IsHandled { get; }
        public WebResponse Response { get; }

        private WebRequestChainHandlerResult(bool isHandled, WebResponse response)
        {
            IsHandled = isHandled;
            Response = response;
        }

        public static WebRequestChainHandlerResult Handled(WebResponse response) =>
            new WebRequestChainHandlerResult(true, response);
    }
}
