/*
 * Issues single-use random tokens and checks them. Tokens are kept in a time-limited concurrent
 * queue that uses the lifetime given to the constructor, and each one can authorize exactly one
 * request.
 */
using System;
using System.Linq;

using PelriVel.Webpage;
using PelriVel.WebServer;

using TimeQueue;

namespace SettingsWebServer
{
    public sealed class WebpageAuthTokenHandler : IWebpageAuthTokenHandler
    {
        private readonly ConcurrentTimeQueue<Token> _tokens;

        public WebpageAuthTokenHandler(TimeSpan tokenLifetime)
        {
            _tokens = new ConcurrentTimeQueue<Token>(tokenLifetime);
        }

        public bool Authorize(string token)
        {
            // The queue is refreshed against the token lifetime before the lookup.
            _tokens.Update();
            var storedToken = _tokens.FirstOrDefault(t => t.Value == token);
            if (storedToken == null || storedToken.IsUsed)
            {
                return false;
            }
            // A token is marked as used but stays in the queue, so a second Authorize call with
            // the same value returns false.
            storedToken.Use();
            return true;
        }

        public string GenerateToken()
        {
            var token = new Token();
            _tokens.Add(token, true);
            return token.Value;
        }

        private class Token
        {
            public string Value { get; }

            public bool IsUsed { get; private set; }

            /// <summary>
            /// The value is a new GUID in its default string form.
            /// </summary>
            public Token() => Value = Guid.NewGuid().ToString();

            public void Use() => IsUsed = true;
        }
    }
}
