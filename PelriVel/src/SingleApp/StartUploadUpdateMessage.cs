/*
 * Immutable message pairing the AppPackage list for an update upload with a token string, exposed
 * through IToken.
 */
using System.Collections.Generic;

using JetBrains.Annotations;

namespace PelriVel.SingleApp
{
    public class StartUploadUpdateMessage : IToken
    {
        public IReadOnlyList<AppPackage> Packages { get; }

        public string Token { get; }

        public StartUploadUpdateMessage(IReadOnlyList<AppPackage> packages, string token)
        {
            Packages = packages;
            Token = token;
        }
    }
}
