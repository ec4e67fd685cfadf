/*
 * Returns an AccessToken on request.
 */
namespace PelriVel.Platform
{
    public interface IAccessTokenProvider
    {
        AccessToken GetAccessToken();
    }
}
