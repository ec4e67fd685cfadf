/*
 * Tracks one web session token, including its authorization flag, an optional AES engine, an
 * expiration time and a menu flag. Authorize, SetupEncryption and a lifetime extension each raise
 * Updated. A background task started by RunTokenLifetimeTask waits until the clock passes
 * ExpirationTime and then raises Expired.
 */
namespace PelriVel.Webpage
{
    using System;
    using System.Threading.Tasks;

    public class WebpageSessionToken
    {
        public string Token { get; }

        public bool IsAuthorized { get; private set; }

        /// <summary>
        /// Encryption counts as on exactly when an engine has been set.
        /// </summary>
        public bool IsEncrypted => this.SessionCryptoEngine != null;

        public IAesCryptoEngine SessionCryptoEngine { get; private set; }

        public DateTimeOffset ExpirationTime { get; private set; }

        public bool IsExpired => Utilities.UtcTime >= this.ExpirationTime;

        public bool ShowMenu { get; set; } = true;

        public event EventHandler Expired;

        public event EventHandler Updated;

        public WebpageSessionToken(string token, DateTimeOffset expirationTime)
        {
            this.Token = token;
            this.ExpirationTime = expirationTime;
        }

        public void Authorize()
        {
            this.IsAuthorized = true;
            
            this.Updated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fire-and-forget; each call starts a separate wait, so calling it twice raises Expired
        /// twice.
        /// </summary>
        public void RunTokenLifetimeTask() => Task.Run(this.TokenLifetimeTask);

        private async Task TokenLifetimeTask()
        {
            var delay = this.ExpirationTime - Utilities.UtcTime;
            // The loop rechecks after each wait because UpdateExpirationTime may move the deadline
            // later; for example, if a 60 s extension arrives during a 30 s wait, the task waits
            // about 60 s more. A token already past expiry raises Expired at once.
            while (delay > TimeSpan.Zero)
            {
                await Task.Delay(delay).ConfigureAwait(false);
                delay = this.ExpirationTime - Utilities.UtcTime;
            }

            this.Expired?.Invoke(this, EventArgs.Empty);
        }

        public string GenerateCookieHeader(TimeSpan lifetime)
        {
            // Max-Age is truncated to whole seconds, so a lifetime of 90.7 s gives Max-Age=90.
            return $"token={this.Token}; Max-Age={(int)lifetime.TotalSeconds}";
        }

        public void UpdateExpirationTime(TimeSpan tokenLifetime)
        {
            var expirationTime = Utilities.UtcTime + tokenLifetime;
            // Expiration only moves forward; a lifetime shorter than the time remaining leaves it
            // unchanged and raises no Updated event.
            if (expirationTime <= this.ExpirationTime)
            {
                return;
            }

            this.ExpirationTime = expirationTime;
            this.Updated?.Invoke(this, EventArgs.Empty);
        }

        public void SetupEncryption(IAesCryptoEngine cryptoEngine)
        {
            this.SessionCryptoEngine = cryptoEngine;
            
            this.Updated?.Invoke(this, EventArgs.Empty);
        }
    }
}
