/*
 * Immutable holder for the access token returned when an auth token is refreshed.
 */
namespace PelriVel.Platform
{
    public sealed class PlatformRefreshAuthTokenResponse
    {
        public PlatformRefreshAuthTokenResponse(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; }
    }
}
