/*
 * Requests a refreshed auth token from the platform, given an AccessToken.
 */
using System.Threading.Tasks;

namespace PelriVel.Platform
{
    public interface IRefreshAccessTokenService
    {
        Task<HttpResponse<PlatformRefreshAuthTokenResponse>> RefreshAccessToken(AccessToken authToken);
    }
}
