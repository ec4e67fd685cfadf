/*
 * Access-token provider that can replace the token and return a refresh token.
 */
namespace PelriVel.Platform
{
    public interface IAuthDataProvider : IAccessTokenProvider
    {
        bool IsAuthRefreshSupported { get; }


        void UpdateAccessToken(AccessToken newAccessToken);

        AccessToken GetAuthRefreshToken();
    }
}
