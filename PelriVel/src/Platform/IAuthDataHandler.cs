/*
 * Header generator that also holds the access token and header pairs for general and
 * firmware-download requests. It can reload or asynchronously refresh the token.
 */
using System.Threading.Tasks;

namespace PelriVel.Platform
{
    public interface IAuthDataHandler : IHeaderGenerator
    {
        AccessToken AccessToken { get; }

        (string, string)[] FirmwareDownloadHeaders { get; }

        (string, string)[] Headers { get; }

        bool IsAuthRefreshSupported { get; }

        void ReloadAccessToken();

        Task RefreshAccessToken();
    }
}
