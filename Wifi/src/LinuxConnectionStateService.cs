/*
 * Decides the device's network state on each service run and raises ConnectionStateChanged when
 * the result differs from the cached one. The checks run in order of cost: WSL, a configured USB
 * link, Pad hotspot mode, a mode change, a recent successful platform response, and, on a Pad, rx
 * packet activity. After those come an HTTP ping to the platform and then to an internet host. On
 * a Pad whose interface shows no traffic, it either reassociates through wpa_cli or, under the
 * shared Wi-Fi mode lock, restarts wpa_supplicant. Both are rate-limited by the stored timestamps.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using PelriVel;
using PelriVel.Platform;
using PelriVel.Services;
using PelriVel.Wifi;

namespace Wifi
{
    /// <summary>
    /// Service for determine device connection state.
    /// Device can check internet and platform connection via PingClient service.
    /// If platform coordinator checks connection state via device request - it returns last known platform connection state.
    /// </summary>
    public sealed class LinuxConnectionStateService : Service, IConnectionStateService, IInitializable
    {
        /// <summary>
        /// These commands name wlan0 directly rather than taking the interface from WifiManager.
        /// </summary>
        public const string RestartWpaSupplicantCommand = "systemctl restart wpa_supplicant@wlan0";
        public const string WpaStateCommand = "wpa_cli -iwlan0 status";
        public const string ReassociateCommand = "wpa_cli -iwlan0 reassociate";

        /// <summary>
        /// Shared with the code that changes Wi-Fi mode, so a wpa_supplicant restart cannot overlap
        /// a mode change.
        /// </summary>
        private readonly AsyncLock _setWifiModeLock;
        private DateTimeOffset _lastRepairTime;
        /// <summary>
        /// Starting both repair and creation times at construction means no restart can happen in
        /// the first five minutes.
        /// </summary>
        private DateTimeOffset _creationTime;
        /// <summary>
        /// MinValue lets the first reassociate run at once.
        /// </summary>
        private DateTimeOffset _lastReassociateTime;

        public IWifiManager WifiManager { get; }
        public ITerminal Terminal { get; }
        public IResponseInfoProvider PlatformResponseInfoProvider { get; }
        public IDeviceTypeProvider DeviceTypeProvider { get; }
        public IInterfaceStatsProvider InterfaceStatsProvider { get; }
        public IPingClient PingClient { get; }
        public IInterfaceInfoParser InterfaceInfoParser { get; }
        public ConnectionStateServiceConfig Config { get; }

        /// <summary>
        /// Connection state event.
        /// </summary>
        public event EventHandler<NetworkConnectionState> ConnectionStateChanged;

        public NetworkConnectionState CachedConnectionState { get; private set; }

        /// <summary>
        /// Forces the first result to be cached and announced even when it equals the default
        /// CachedConnectionState.
        /// </summary>
        private bool _firstRun = true;
        /// <summary>
        /// Latches true once wpa_state is COMPLETED; UpdateWpaState stops querying until
        /// RepairWifiConnection clears it.
        /// </summary>
        private bool _wpaStateCompleted;
        private string _previousWpaState;

        public LinuxConnectionStateService(IPingClient pingClient, IWifiManager wifiManager,
            IInterfaceInfoParser interfaceInfoParser, ITerminal terminal,
            IResponseInfoProvider platformResponseInfoProvider, IDeviceTypeProvider deviceTypeProvider,
            IInterfaceStatsProvider interfaceStatsProvider, AsyncLock setWifiModeLock,
            ConnectionStateServiceConfig config)
            : base("LinuxConnectionStateService", config.ConnectionCheckInterval)
        {
            Config = config;
            Terminal = terminal;
            PlatformResponseInfoProvider = platformResponseInfoProvider;
            DeviceTypeProvider = deviceTypeProvider;
            InterfaceStatsProvider = interfaceStatsProvider;
            PingClient = pingClient;
            WifiManager = wifiManager;
            InterfaceInfoParser = interfaceInfoParser;
            _setWifiModeLock = setWifiModeLock;
            _creationTime = Utilities.UtcTime;
            _lastRepairTime = Utilities.UtcTime;
            _lastReassociateTime = DateTimeOffset.MinValue;
        }

        protected override Task OnInitialize()
        {
            return GetCurrentConnectionState();
        }

        protected override Task RunMethod()
        {
            return GetCurrentConnectionState();
        }

        /// <summary>
        /// Gets current connection state.
        /// </summary>
        /// <returns>Connection state.</returns>
        public async Task<NetworkConnectionState> GetCurrentConnectionState()
        {
            NetworkConnectionState connectionState = await GetCurrentConnectionStateInner().ConfigureAwait(false);

            // Handlers receive only changes, plus the first result.
            if (connectionState != CachedConnectionState || _firstRun)
            {
                Logger.Info($"Connection state updated to: {connectionState}");
                CachedConnectionState = connectionState;
                _firstRun = false;
                ConnectionStateChanged?.Invoke(this, connectionState);
            }
            return connectionState;
        }

        private async Task<NetworkConnectionState> GetCurrentConnectionStateInner()
        {
            if (Utilities.IsRunningOnWsl())
            {
                return NetworkConnectionState.Ok;
            }

            if (IsUsbInterfaceConfigured())
            {
                return NetworkConnectionState.Ok;
            }

            // If device in AccessPoint mode it will be never connected to the internet.
            if (WifiManager.Mode == WifiMode.Hotspot && DeviceTypeProvider.DeviceType == DeviceType.Pad)
            {
                return NetworkConnectionState.NoInternet;
            }

            if (WifiManager.IsChangingMode)
            {
                return NetworkConnectionState.NoInternet;
            }

            UpdateWpaState();

            if (IsPlatformConnectionStateValid(out var connectionState) && connectionState.HasValue)
            {
                return connectionState.Value;
            }

            // A Pad counts as having no network when its default interface receives no new
            // packets.
            if (DeviceTypeProvider.DeviceType == DeviceType.Pad && !InterfaceStatsProvider.IsInterfaceWorking(WifiManager.DefaultInterfaceName))
            {
                // If wpa_state is COMPLETED, restart wpa_supplicant when needed, otherwise try to reassociate.
                if (_wpaStateCompleted)
                {
                    // Restart only when platform requests have failed for over five minutes and
                    // the last repair is older than five minutes.
                    if (!WifiManager.IsChangingMode && PlatformRequestsAreFailing())
                    {
                        Logger.Warn("Interface is not working, restarting wpa_supplicant");
                        await RepairWifiConnection().ConfigureAwait(false);
                    }

                    return NetworkConnectionState.NoNetwork;
                }
                else if (Utilities.UtcTime - _lastReassociateTime > TimeSpan.FromSeconds(10))
                {
                    Logger.Info("wpa_cli reassociate");
                    Terminal.Execute(ReassociateCommand);
                    _lastReassociateTime = Utilities.UtcTime;
                }

                return NetworkConnectionState.NoNetwork;
            }

            // Ping result may be false on slow connections.
            TimeSpan timeout = Config.PingTimeout;
            // A successful platform ping means Ok, so the internet ping runs only when the
            // platform cannot be reached.
            bool platformPingResult = await PingClient.HttpPing(Config.PlatformUrl, timeout).ConfigureAwait(false);
            if (platformPingResult)
            {
                return NetworkConnectionState.Ok;
            }

            bool internetPingResult = await PingClient.HttpPing("http://google.com", timeout).ConfigureAwait(false);
            // An internet reply without a platform reply gives NoPlatform; no reply from either
            // gives NoInternet.
            return internetPingResult ? NetworkConnectionState.NoPlatform : NetworkConnectionState.NoInternet;
        }

        private void UpdateWpaState()
        {
            if (_wpaStateCompleted)
            {
                return;
            }

            // A missing wpa_state line gives a null state, which counts as not completed.
            string wpaStateString = Terminal.Execute(WpaStateCommand).Output.Split('\n')
                                            .FirstOrDefault(s => s.StartsWith("wpa_state=", StringComparison.Ordinal));
            string wpaState = wpaStateString?.Substring("wpa_state=".Length);
            if (_previousWpaState != wpaState)
            {
                Logger.Debug("wpa state is " + wpaState);
                _previousWpaState = wpaState;
            }
            _wpaStateCompleted = wpaState == "COMPLETED";
        }

        /// <summary>
        /// Checks if wi-fi connection is available in case of some errors we will assume that we are using wi-fi connection and it is working.
        /// </summary>
        private bool IsPlatformConnectionStateValid(out NetworkConnectionState? connectionState)
        {
            HttpResponseInfo lastResponseInfo = PlatformResponseInfoProvider.LastResponseInfo;
            connectionState = null;
            if (lastResponseInfo == null)
            {
                return false;
            }

            if (!lastResponseInfo.PlatformAccessible)
            {
                return false;
            }

            // Only a response that reached the platform and is younger than MaxCachedStateAge
            // yields Ok; older responses fall through to the later checks.
            bool platformConnectionInfoIsValid = Utilities.UtcTime - lastResponseInfo.Time < Config.MaxCachedStateAge;
            if (platformConnectionInfoIsValid)
            {
                connectionState = NetworkConnectionState.Ok;
            }

            return platformConnectionInfoIsValid;
        }

        /// <summary>
        /// With no successful response, the timing counts from service creation. For example, a
        /// last response 6 minutes old and a last repair 7 minutes old give true, but a repair 4
        /// minutes old gives false.
        /// </summary>
        private bool PlatformRequestsAreFailing()
        {
            HttpResponseInfo lastResponseInfo = PlatformResponseInfoProvider.LastResponseInfo;
            DateTimeOffset currentTime = Utilities.UtcTime;
            TimeSpan checkDelay = TimeSpan.FromMinutes(5);

            if (lastResponseInfo == null || !lastResponseInfo.PlatformAccessible)
            {
                return currentTime - _creationTime > checkDelay && currentTime - _lastRepairTime > checkDelay;
            }

            return currentTime - lastResponseInfo.Time > checkDelay && currentTime - _lastRepairTime > checkDelay;
        }

        private async Task RepairWifiConnection()
        {
            using (await _setWifiModeLock.LockAsync().ConfigureAwait(false))
            {
                await Terminal.ExecuteAsync(RestartWpaSupplicantCommand).ConfigureAwait(false);
                _lastRepairTime = Utilities.UtcTime;
                // Clearing the latch makes the next run query wpa_state again after the restart.
                _wpaStateCompleted = false;
            }
        }

        private bool IsUsbInterfaceConfigured()
        {
            // Uses the substring match in the parser, so any interface with "usb" in its
            // networkctl line counts.
            var info = InterfaceInfoParser.GetInterfaceInfo("usb");
            if (info != null && info.State == InterfaceState.Configured)
            {
                Logger.Info("Usb interface is connected and configured, no sense in checking wi-fi connection");
                return true;
            }

            return false;
        }
    }
}
