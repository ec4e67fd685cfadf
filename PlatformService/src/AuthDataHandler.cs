/*
 * Keeps the current access token and the request headers built from it, and renews both when a
 * refresh is requested. The constructor loads everything once through ReloadAccessToken, which
 * reads the token from the auth data provider and asks the header generator for a new header set,
 * so Headers and FirmwareDownloadHeaders follow the last load. RefreshAccessToken checks
 * registration and refresh support, trades the refresh token through the refresh service, writes
 * the new token back to the provider and then reloads.
 */
using PelriVel;
using PelriVel.Platform;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace PlatformService
{
    /// <summary>
    /// Provides AccessToken, IHeaderGenerator and auth refresh after receiving authorization error to access Platform</summary>
    public class AuthDataHandler : IAuthDataHandler, IHeaderGenerator
    {
        /// <summary>
        /// Replaced with a new array on each reload; request helpers read it at call time, so they
        /// pick up a refreshed token.
        /// </summary>
        public ValueTuple<string,string>[] Headers { get; private set; }
        /// <summary>
        /// The same headers plus a km-accept entry asking for a Debian package, rebuilt together
        /// with Headers.
        /// </summary>
        public ValueTuple<string, string>[] FirmwareDownloadHeaders { get; private set; }

        /// <summary>
        /// Provides authorization data (auth key/AccessToken)
        /// </summary>
        public IAuthDataProvider AuthDataProvider { get; }

        /// <summary>
        /// Generates input headers from accessToken
        /// </summary>
        public IHeaderGenerator HeaderGenerator { get; }

        /// <summary>
        /// Provides ability to refresh AccessToken
        /// </summary>
        public IRefreshAccessTokenService RefreshAccessTokenService { get; }

        /// <summary>
        /// Access Token, received from Platform
        /// </summary>
        public AccessToken AccessToken { get; protected set; }

        public bool IsAuthRefreshSupported => AuthDataProvider.IsAuthRefreshSupported;

        public IRegistrationStatusProvider RegistrationStatusProvider { get; }


        public AuthDataHandler(IAuthDataProvider authDataProvider, IHeaderGenerator headerGenerator, IRefreshAccessTokenService refreshAccessTokenService, IRegistrationStatusProvider registrationStatusProvider)
        {
            AuthDataProvider = authDataProvider;
            HeaderGenerator = headerGenerator;
            RefreshAccessTokenService = refreshAccessTokenService;
            RegistrationStatusProvider = registrationStatusProvider;

            // Fills Headers before any caller can read them.
            ReloadAccessToken();
        }

        public void ReloadAccessToken()
        {
            AccessToken = AuthDataProvider.GetAccessToken();
            Headers = HeaderGenerator.GenerateHeaders();
            FirmwareDownloadHeaders = Headers.Concat(new[] { ("km-accept", "application/x-debian-package") }).ToArray();
        }


        /// <summary>
        /// Gives a fresh array for the given content type without changing the stored Headers.
        /// </summary>
        public ValueTuple<string, string>[] GenerateHeaders(string contentType = "application/json") => HeaderGenerator.GenerateHeaders(contentType);

        public async Task RefreshAccessToken()
        {
            try
            {
                if (!RegistrationStatusProvider.IsDeviceRegistered)
                {
                    throw new InvalidOperationException("Can't refresh access token since device is not registered");
                }

                if (!IsAuthRefreshSupported)
                {
                    throw new InvalidOperationException("Can't refresh access token since this operation is not supported");
                }

                // The refresh token comes from the provider, not from AccessToken.
                AccessToken authToken = AuthDataProvider.GetAuthRefreshToken();
                var accessTokenResponse = await RefreshAccessTokenService.RefreshAccessToken(authToken).ConfigureAwait(false);

                if (accessTokenResponse.IsError)
                {
                    throw new HttpRequestException($"Refresh access token error, status code: {accessTokenResponse.Status}");
                }

                var newAccessToken = new AccessToken(accessTokenResponse.Value.AccessToken);
                // The token must be stored in the provider first, because ReloadAccessToken reads
                // it back from there.
                AuthDataProvider.UpdateAccessToken(newAccessToken);
                ReloadAccessToken();
            }
            catch (Exception ex)
            {
                // Every failure, including the two checks and HTTP errors, reaches the caller as a
                // plain Exception with the inner message, so callers can't tell the cases apart by
                // type.
                throw new Exception($"Refresh access token error: {Utilities.GetMessage(ex)}");
            }
        }
    }
}
