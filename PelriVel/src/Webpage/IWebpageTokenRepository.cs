/*
 * Persists session tokens: saving takes a read-only collection, while loading returns a new
 * mutable list for the caller.
 */
using System.Collections.Generic;

namespace PelriVel.Webpage
{
    public interface IWebpageTokenRepository
    {
        void SaveTokens(IReadOnlyCollection<WebpageSessionToken> tokens);
        List<WebpageSessionToken> LoadTokens();
    }
}
