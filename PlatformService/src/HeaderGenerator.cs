/*
 * Builds the three headers sent with platform requests: no-cache, the given content type, and the
 * access token under a configurable header name. The token is read from the provider on every
 * call, so each array carries the provider's current token.
 */
using PelriVel.Platform;
using System;

namespace PlatformService
{
    public class HeaderGenerator : IHeaderGenerator
    {
        public string PlatformAuthHeaderName { get; }

        public IAccessTokenProvider AccessTokenProvider { get; }


        public HeaderGenerator(string platformAuthHeaderName, IAccessTokenProvider accessTokenProvider)
        {
            PlatformAuthHeaderName = platformAuthHeaderName;
            AccessTokenProvider = accessTokenProvider;
        }

        public (string, string)[] GenerateHeaders(string contentType = "application/json")
        {
            var result = AccessTokenProvider.GetAccessToken();

            return new[]
            {
                ("Cache-Control", "no-cache"),
                ("Content-Type", contentType),
                (PlatformAuthHeaderName, result.Value)
            };
        }
    }
}
