/*
 * Periodic service that checks connectivity every ConnectionCheckInterval. It HTTP-pings the
 * platform and, only if that fails, a fixed public site, then reports Ok, NoPlatform or
 * NoInternet. ConnectionStateChanged fires when the result differs from the cached one, and always
 * on the first check so subscribers learn the initial state.
 */
using System;
using System.Threading.Tasks;
using PelriVel.Wifi;

namespace Wifi
{
    using PelriVel;
    using PelriVel.Services;

    public sealed class WindowsConnectionStateService : Service, IConnectionStateService, IInitializable
    {
        public NetworkConnectionState CachedConnectionState { get; private set; } 
        public IPingClient PingClient { get; }
        public ConnectionStateServiceConfig Config { get; }
        public event EventHandler<NetworkConnectionState> ConnectionStateChanged;

        public WindowsConnectionStateService(IPingClient pingClient, ConnectionStateServiceConfig config)
            : base("WindowsConnectionStateService", config.ConnectionCheckInterval)
        {
            Config = config;
            PingClient = pingClient;
        }
        
        protected override Task RunMethod() => GetCurrentConnectionState();
        /// <summary>
        /// Forces the first result to be published even when it equals the default value of
        /// CachedConnectionState.
        /// </summary>
        private bool _firstRun = true;

        public async Task<NetworkConnectionState> GetCurrentConnectionState()
        {
            var connectionState = await GetCurrentConnectionStateInner().ConfigureAwait(false);
            if (connectionState != CachedConnectionState || _firstRun)
            {
                CachedConnectionState = connectionState;
                _firstRun = false;
                ConnectionStateChanged?.Invoke(this, connectionState);
            }

            return connectionState;
        }

        private async Task<NetworkConnectionState> GetCurrentConnectionStateInner()
        {
            var timeout = Config.PingTimeout;
            // The second ping runs only when the platform ping fails, so one check can take up to
            // about twice PingTimeout.
            var platformPingResult = await PingClient.HttpPing(Config.PlatformUrl, timeout).ConfigureAwait(false);
            if (platformPingResult) return NetworkConnectionState.Ok;

            var internetPingResult = await PingClient.HttpPing("http://google.com", timeout).ConfigureAwait(false);
            return internetPingResult ? NetworkConnectionState.NoPlatform : NetworkConnectionState.NoInternet;
        }
    }
}
