using System;
using PelriVel;
using PelriVel.Platform;

namespace PlatformService
{
    /// <summary>
    /// Holds the device token read from the token file at start; the platform gives no way to
    /// refresh it.
    /// </summary>
    public class SimpleAuthDataProvider : IAuthDataProvider
    {
        private AccessToken _accessToken;

        public bool IsAuthRefreshSupported => false;

        public SimpleAuthDataProvider(AccessToken accessToken)
        {
            _accessToken = accessToken;
        }

        public AccessToken GetAccessToken() => _accessToken;

        public void UpdateAccessToken(AccessToken newAccessToken) => _accessToken = newAccessToken;

        public AccessToken GetAuthRefreshToken() => throw new NotSupportedException("Auth refresh is not supported");
    }
}
