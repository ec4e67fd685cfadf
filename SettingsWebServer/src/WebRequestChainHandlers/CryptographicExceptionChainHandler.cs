/*
 * Maps a CryptographicException to a 400 Bad Request JSON problem of type warning. This includes
 * the one SetSessionTokenChainHandler throws when a session token can't be created.
 */
using System.Net;
using System.Security.Cryptography;
using PelriVel;
using PelriVel.Webpage;

namespace SettingsWebServer.WebRequestChainHandlers
{
    public sealed class CryptographicExceptionChainHandler : BaseWebpageErrorChainHandler<CryptographicException>
    {
        /// <summary>
        /// No logStacktrace argument is passed, so the base class logs only the message.
        /// </summary>
        public CryptographicExceptionChainHandler(EncodeResponseChainHandler encodeResponseChainHandler)
            : base(encodeResponseChainHandler)
        {
        }

        public override string GetErrorMessage(CryptographicException exception)
        {
            return $"Core exception: {Utilities.GetMessage(exception)}";
        }

        public override ProblemType GetProblemType(CryptographicException exception)
        {
            return ProblemType.warning;
        }

        public override HttpStatusCode GetStatusCode(CryptographicException exception)
        {
            return HttpStatusCode.BadRequest;
        }
    }
}
