/*
 * Immutable response wrapping a single auth token string, stored without any check.
 */
namespace PelriVel.SingleApp
{
    public sealed class WebmanagerAuthTokenResponse
    {
        public string AuthToken { get; }

        public WebmanagerAuthTokenResponse(string authToken)
        {
            AuthToken = authToken;
        }
    }
}
