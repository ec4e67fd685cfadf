/*
 * Implements the refresh service without any network call: every request completes at once with a
 * MethodNotAllowed error, so AuthDataHandler.RefreshAccessToken fails whenever it uses this
 * service.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Platform;

namespace PlatformService
{
    public class FakeRefreshAccessTokenService : IRefreshAccessTokenService
    {
        public FakeRefreshAccessTokenService()
        {
        }

        public Task<HttpResponse<PlatformRefreshAuthTokenResponse>> RefreshAccessToken(AccessToken authToken)
        {
            var result = HttpResponse.Error<PlatformRefreshAuthTokenResponse>(HttpStatusCode.MethodNotAllowed);
            return Task.FromResult(result);
        }
    }
}
