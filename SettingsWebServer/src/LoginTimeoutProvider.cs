/*
 * Tracks failed logins and imposes a growing lockout once more than FreeLoginCount failures have
 * occurred without a success in between. LoginFail advances the counter and the lockout,
 * GetCurrentTimeout reports the remaining wait, and SuccessfulLogin resets both.
 */
using PelriVel.Webpage;
using System;

namespace SettingsWebServer
{
    public class LoginTimeoutProvider : ILoginTimeoutProvider
    {
        public LoginTimeoutProviderConfig Config { get; }

        public LoginTimeoutProvider(LoginTimeoutProviderConfig config)
        {
            Config = config;
        }

        private int _currentLoginTry;
        private TimeSpan _currentLoginTimeout;
        private DateTime _loginUnlockTime;

        public TimeSpan GetCurrentTimeout()
        {
            if (_currentLoginTry > Config.FreeLoginCount)
            {
                var timeout = _loginUnlockTime - DateTime.UtcNow;
                if (timeout >= TimeSpan.Zero)
                {
                    return timeout;
                }
                else
                {
                    return TimeSpan.Zero;
                }
            }
            else
            {
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// The lockout starts at StartLoginTimeout, grows by LoginTimeoutStep with each further
        /// failure and is capped at MaxLoginTimeout. With FreeLoginCount 3, start 10 s, step 5 s
        /// and max 20 s, failures four to seven give 10, 15, 20 and 20 s.
        /// </summary>
        public void LoginFail()
        {
            _currentLoginTry++;
            if (_currentLoginTry > Config.FreeLoginCount)
            {
                if (_currentLoginTimeout == TimeSpan.Zero)
                {
                    _currentLoginTimeout = Config.StartLoginTimeout;
                }
                else
                {
                    _currentLoginTimeout += Config.LoginTimeoutStep;
                }

                if (_currentLoginTimeout > Config.MaxLoginTimeout)
                {
                    _currentLoginTimeout = Config.MaxLoginTimeout;
                }

                _loginUnlockTime = DateTime.UtcNow + _currentLoginTimeout;
            }
        }

        /// <summary>
        /// The unlock time is left as it is, but with the counter at zero GetCurrentTimeout returns
        /// zero.
        /// </summary>
        public void SuccessfulLogin()
        {
            _currentLoginTry = 0;
            _currentLoginTimeout = TimeSpan.Zero;
        }
    }
}
