/*
 * Keeps the in-memory list of web page session tokens behind one lock and writes every change
 * through to the token repository. At construction it loads the saved tokens, drops those already
 * expired, and for each survivor subscribes to its Expired and Updated events and starts its
 * lifetime task; CreateToken does the same for a new token. An Expired event removes the token and
 * unsubscribes from it, Updated resaves the whole list, and ClearTokens unsubscribes from every
 * token before emptying the list. Password checks go to the injected pin-code handler.
 */
using System.Collections.Generic;
using System.Linq;
using PelriVel;
using PelriVel.Webpage;

namespace SettingsWebServer
{
    public sealed class WebpageTokenProvider : IWebpageTokenProvider
    {
        private readonly object _lockObject = new object();
        private readonly List<WebpageSessionToken> _tokens;
        private readonly ITokenHandler _pinCodeHandler;

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while other threads add
        /// or remove tokens.
        /// </summary>
        public IReadOnlyList<WebpageSessionToken> Tokens
        {
            get
            {
                lock (_lockObject)
                    return _tokens.ToList();
            }
        }

        public IWebpageTokenRepository TokenRepository { get; }


        public WebpageTokenProvider(ITokenHandler pinCodeHandler, IWebpageTokenRepository tokenRepository)
        {
            TokenRepository = tokenRepository;
            _pinCodeHandler = pinCodeHandler;
            _tokens = TokenRepository.LoadTokens()
                .Where(t => !t.IsExpired)
                .ToList();

            foreach (var token in _tokens)
            {
                token.Expired += OnTokenExpired;
                token.Updated += OnTokenUpdated;
                // The handlers are attached before the lifetime task starts, so an event raised by
                // the running task reaches this provider.
                token.RunTokenLifetimeTask();
            }
        }


        /// <summary>
        /// The lock serializes saves with list changes, but the repository may skip the write when
        /// the token count is unchanged within its minimum rewrite interval.
        /// </summary>
        private void OnTokenUpdated(object sender, System.EventArgs e)
        {
            lock (_lockObject)
                TokenRepository.SaveTokens(_tokens);
        }


        private void OnTokenExpired(object sender, System.EventArgs e)
        {
            if (sender is WebpageSessionToken token)
                RemoveToken(token);
        }


        public WebpageSessionToken CreateToken(System.TimeSpan lifetime)
        {
            // A zero or negative lifetime fails the assertion; the token would otherwise already
            // be expired when created.
            System.Diagnostics.Trace.Assert((lifetime > System.TimeSpan.Zero));
            var tokenId = System.Guid.NewGuid().ToString();
            var webpageToken = new WebpageSessionToken(tokenId, PelriVel.Utilities.UtcTime + lifetime);
            webpageToken.Expired += OnTokenExpired;
            webpageToken.Updated += OnTokenUpdated;
            webpageToken.RunTokenLifetimeTask();
            AddToken(webpageToken);
            return webpageToken;
        }


        public void AddToken(WebpageSessionToken token)
        {
            lock (_lockObject)
            {
                _tokens.Add(token);
                TokenRepository.SaveTokens(_tokens);
            }
        }


        /// <summary>
        /// A null id returns null at once; an id with no match also returns null, because List.Find
        /// gives the default value.
        /// </summary>
        public WebpageSessionToken FindToken(string token)
        {
            if (token == null)
                return null;

            lock (_lockObject)
                return _tokens.Find(t => t.Token == token);
        }


        /// <summary>
        /// Removing a token that is not in the list still saves and unsubscribes, which leaves the
        /// list unchanged.
        /// </summary>
        public void RemoveToken(WebpageSessionToken token)
        {
            lock (_lockObject)
            {
                _tokens.Remove(token);
                TokenRepository.SaveTokens(_tokens);
                token.Updated -= OnTokenUpdated;
                token.Expired -= OnTokenExpired;
            }
        }


        /// <summary>
        /// Unsubscribing first means later events from the cleared tokens no longer save or remove
        /// anything here.
        /// </summary>
        public void ClearTokens()
        {
            lock (_lockObject)
            {
                foreach (var token in _tokens)
                {
                    token.Updated -= OnTokenUpdated;
                    token.Expired -= OnTokenExpired;
                }
                _tokens.Clear();
                TokenRepository.SaveTokens(_tokens);
            }
        }


        public bool AreCredentialsOk(string password)
        {
            return _pinCodeHandler.IsValid(password);
        }
    }
}
