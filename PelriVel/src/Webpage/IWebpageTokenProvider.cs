/*
 * Keeps web page session tokens in memory. Callers check a password, create a token with a given
 * lifetime, then later look it up by its string, remove it or clear them all.
 */
using System;
using System.Collections.Generic;

namespace PelriVel.Webpage
{
    public interface IWebpageTokenProvider
    {
        IReadOnlyList<WebpageSessionToken> Tokens { get; }
        void AddToken(WebpageSessionToken token);
        bool AreCredentialsOk(string password);
        void ClearTokens();
        /// <summary>
        /// The lifetime is supplied per call, so each caller chooses how long a session lasts.
        /// </summary>
        WebpageSessionToken CreateToken(TimeSpan lifetime);
        WebpageSessionToken FindToken(string token);
        void RemoveToken(WebpageSessionToken token);
    }
}
