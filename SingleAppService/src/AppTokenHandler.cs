/*
 * Decides whether a request token is accepted by comparing it with an MD5 hex hash of the device
 * access token and with the app token held in local config.
 */
using PelriVel;
using System.Security.Cryptography;
using System.Text;

namespace SingleAppService
{
    public class AppTokenHandler : ITokenHandler
    {
        private readonly IReadOnlyDorreNexLocalConfig _localConfig;
        private readonly string _deviceTokenHash;
        /// <summary>
        /// Captured once in the constructor, whereas AppToken itself is reread from the config on
        /// every IsValid call.
        /// </summary>
        private readonly bool _deviceActivatedAtStartup;

        public AppTokenHandler(IReadOnlyDorreNexLocalConfig localConfig, AccessToken token)
        {
            _localConfig = localConfig;
            _deviceTokenHash = ComputeTokenHash(token.Value);
            _deviceActivatedAtStartup = !string.IsNullOrEmpty(_localConfig.AppToken);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the device token with MD5 and formats the digest with
        /// Utilities.GetHexHash. It runs once, at construction.
        /// </summary>
        private string ComputeTokenHash(string deviceToken)
        {
            using (MD5 md5 = MD5.Create())
            {
                var source = Encoding.UTF8.GetBytes(deviceToken);
                var hash = md5.ComputeHash(source);
                return Utilities.GetHexHash(hash);
            }
        }

        /// <summary>
        /// There are three cases. With no app token now, only the device hash matches. With an app
        /// token present at startup, only that token matches. With an app token set after startup,
        /// either one matches.
        /// </summary>
        public bool IsValid(string token)
        {
            if (string.IsNullOrEmpty(_localConfig.AppToken))
            {
                // Token is empty, means device doesn't at least one app installed.
                return token == _deviceTokenHash;
            }

            if (_deviceActivatedAtStartup)
            {
                return token == _localConfig.AppToken;
            }
            return (token == _deviceTokenHash || token == _localConfig.AppToken);
        }
    }
}
