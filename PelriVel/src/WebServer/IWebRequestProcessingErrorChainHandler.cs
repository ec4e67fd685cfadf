/*
 * Chain step given a request and an exception, returning an error-chain result.
 */
using System;
using System.Threading.Tasks;

namespace PelriVel.WebServer
{
    public interface IWebRequestProcessingErrorChainHandler
    {
        Task<WebRequestErrorChainHandlerResult> TryHandle(WebRequest request, Exception exception);
    }
}
