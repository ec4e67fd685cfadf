/*
 * Drives four status LEDs from wifi, wall, connection and platform state, and plays the reset and
 * dance animations and the IR pairing pattern. LedState decides who writes the LEDs. In Default,
 * the periodic RunMethod and the event handlers draw status. In IrControlPairing, RunMethod draws
 * the pairing pattern. In Reset or Dance, only the running animation writes. Wifi and connection
 * events redraw through Task.Run, so LED writes can come from several threads. Pairing changes and
 * finished animations call RunMethod so the LEDs show the new state at once.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Box;
using PelriVel.Platform;
using PelriVel.Services;
using PelriVel.Wifi;

#nullable enable
namespace Box
{
    public class LedService : Service, ILedService, IInitializable
    {
        /// <summary>
        /// Holds the same four LEDs in Error, Hotspot, Internet, Platform order, so TurnOnSingleLed
        /// can switch off every LED except its target.
        /// </summary>
        private readonly ImmutableArray<Led> _leds;

        public Led ErrorLed { get; }
        public Led HotspotLed { get; }
        public Led InternetLed { get; }
        public Led PlatformLed { get; }

        public IWifiManager WifiManager { get; }
        public IWallManager WallManager { get; }
        public IDeviceModeManager DeviceModeManager { get; }
        public IConnectionStateService ConnectionStateService { get;  }
        public IPlatformService PlatformService { get; }

        public LedState LedState { get; private set; } = LedState.Default;

        /// <summary>
        /// Last connection state seen by VisualizeNetwork; a problem state is drawn steady only
        /// after it has been seen on two consecutive checks.
        /// </summary>
        private NetworkConnectionState _previousState = NetworkConnectionState.Ok;

        /// <summary>
        /// Subscribes to wifi mode, connection state and wall status events here, so redraws can
        /// start as soon as the service is built; the configured IterationInterval goes to the
        /// Service base.
        /// </summary>
        public LedService(Led hotspotLed, Led internetLed, Led platformLed, Led errorLed, IWifiManager wifiManager, IWallManager wallManager, IPlatformService platformService, IDeviceModeManager deviceModeManager, IConnectionStateService connectionStateService, LedServiceConfig config)
            : base(nameof(LedService), config.IterationInterval)
        {
            HotspotLed = hotspotLed;
            InternetLed = internetLed;
            PlatformLed = platformLed;
            ErrorLed = errorLed;
            _leds = ImmutableArray.Create(ErrorLed, HotspotLed, InternetLed, PlatformLed);
            WifiManager = wifiManager;
            WallManager = wallManager;
            PlatformService = platformService;
            DeviceModeManager = deviceModeManager;
            ConnectionStateService = connectionStateService;
            wifiManager.ModeChangedEvent += OnWifiModeChanged;
            wifiManager.ModeChangingEvent += OnWifiModeChanging;
            ConnectionStateService.ConnectionStateChanged += OnCheckConnection;
            WallManager.WallStatusUpdatedEvent += OnWallStatusUpdated;
        }

        protected override async Task RunMethod()
        {
            // During an animation only the animation writes the LEDs, so the periodic step leaves
            // them alone.
            if (LedState is LedState.Reset or LedState.Dance)
            {
                return;
            }

            if (LedState == LedState.Default)
            {
                WallStatus? wallStatus = WallManager.CachedWallStatus;

                VisualizeError(wallStatus, WallManager.CachedEmergencyStopActivated);
                // The hotspot LED pulses while the wifi mode is changing; otherwise it shows the
                // final mode.
                VisualizeHotspot(WifiManager.Mode, !WifiManager.IsChangingMode);
                await VisualizeNetwork().ConfigureAwait(false);
            }
            else if (LedState == LedState.IrControlPairing)
            {
                ErrorLed.SetMode(LedMode.Pulse);
                HotspotLed.SetMode(LedMode.Off);
                InternetLed.SetMode(LedMode.Off);
                PlatformLed.SetMode(LedMode.Off);
            }
        }

        private void OnWallStatusUpdated(object sender, WallStatus status) => VisualizeError(status, WallManager.CachedEmergencyStopActivated);

        private void OnWifiModeChanging(object sender, WifiMode mode) => Task.Run(() => VisualizeHotspot(mode, false));

        private void OnWifiModeChanged(object sender, EventArgs e) => Task.Run(() => VisualizeHotspot(WifiManager.Mode, true));

        /// <summary>
        /// Pulse while a mode change is still in progress, steady on once the final mode is
        /// Hotspot, and off for any other final mode.
        /// </summary>
        private void VisualizeHotspot(WifiMode mode, bool isFinal)
        {
            if (!isFinal)
            {
                HotspotLed.SetMode(LedMode.Pulse);
            }
            else if (mode == WifiMode.Hotspot)
            {
                HotspotLed.SetMode(LedMode.On);
            }
            else
            {
                HotspotLed.SetMode(LedMode.Off);
            }
        }

        private void OnCheckConnection(object sender, NetworkConnectionState connectionState) => Task.Run(VisualizeNetwork);

        public void StartIrControlPairingMode()
        {
            LedState = LedState.IrControlPairing;
            Task.Run(RunMethod);
        }

        public void StopIrControlPairingMode()
        {
            LedState = LedState.Default;
            Task.Run(RunMethod);
        }

        public async Task PlayResetAnimation()
        {
            // The state from before the animation is restored in finally, even if an LED write
            // throws, and RunMethod then redraws it.
            LedState startState = LedState;

            try
            {
                LedState = LedState.Reset;
                SetModeForAllLeds(LedMode.On);
                await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
                SetModeForAllLeds(LedMode.Off);
            }
            finally
            {
                LedState = startState;
                await RunMethod().ConfigureAwait(false);
            }
        }

        private void SetModeForAllLeds(LedMode mode)
        {
            ErrorLed.SetMode(mode);
            HotspotLed.SetMode(mode);
            InternetLed.SetMode(mode);
            PlatformLed.SetMode(mode);
        }

        private void TurnOnSingleLed(Led led)
        {
            foreach (Led otherLed in _leds)
            {
                if (led != otherLed)
                {
                    otherLed.SetMode(LedMode.Off);
                }
            }

            led.SetMode(LedMode.On);
        }


        public async Task PlayDanceAnimation()
        {
            LedState startState = LedState;
            // Fourteen steps of 0.35 seconds make the dance last about 4.9 seconds. It runs a
            // single-LED chase from Error to Platform twice, then flashes all LEDs twice.
            TimeSpan stepTime = TimeSpan.FromSeconds(0.35);
            Action[] steps = {
                () => TurnOnSingleLed(ErrorLed),
                () => TurnOnSingleLed(HotspotLed),
                () => TurnOnSingleLed(InternetLed),
                () => TurnOnSingleLed(PlatformLed),
                () => SetModeForAllLeds(LedMode.Off),
                () => TurnOnSingleLed(ErrorLed),
                () => TurnOnSingleLed(HotspotLed),
                () => TurnOnSingleLed(InternetLed),
                () => TurnOnSingleLed(PlatformLed),
                () => SetModeForAllLeds(LedMode.Off),
                () => SetModeForAllLeds(LedMode.On),
                () => SetModeForAllLeds(LedMode.Off),
                () => SetModeForAllLeds(LedMode.On),
                () => SetModeForAllLeds(LedMode.Off),
            };

            try
            {
                LedState = LedState.Dance;

                foreach (var step in steps)
                {
                    step();

                    await Task.Delay(stepTime).ConfigureAwait(false);
                }
            }
            finally
            {
                LedState = startState;
                await RunMethod().ConfigureAwait(false);
            }
        }

        private async Task VisualizeNetwork()
        {
            // A platform response counts as proof of connectivity only while it is less than 40
            // seconds old.
            TimeSpan platformAccessibleTimeout = TimeSpan.FromSeconds(40);
            HttpResponseInfo? lastResponseInfo = PlatformService.LastResponseInfo;

            // Example: an accessible response 30 seconds old turns both network LEDs off, whatever
            // the cached connection state says; at 50 seconds the cached state decides instead.
            if (lastResponseInfo != null && lastResponseInfo.PlatformAccessible && Utilities.UtcTime - lastResponseInfo.Time < platformAccessibleTimeout)
            {
                _previousState = NetworkConnectionState.Ok;
                Visualize(NetworkConnectionState.Ok, true);
                return;
            }

            // During a wifi mode change, the network LEDs and _previousState are left as they are.
            if (WifiManager.IsChangingMode)
            {
                return;
            }

            NetworkConnectionState state = ConnectionStateService.CachedConnectionState;

            if (state == NetworkConnectionState.Ok)
            {
                Visualize(NetworkConnectionState.Ok, true);
            }
            else
            {
                // A problem state pulses first and turns steady on the next check that still
                // reports it: Ok then NoInternet pulses the internet LED, and a second NoInternet
                // lights it steadily.
                bool isFinal = _previousState == state;
                Visualize(state, isFinal);
            }

            _previousState = state;
        }

        private void VisualizeError(WallStatus? status, bool alarmStatus)
        {
            // Outside Default, the error LED belongs to pairing or an animation, so wall updates
            // must not overwrite it.
            if (LedState != LedState.Default)
            {
                return;
            }

            if (status == null)
            {
                return;
            }

            // A device counts as faulty when it reports errors or runs in a mode other than the
            // device mode manager's current one; an empty device list counts as no error.
            bool isError = status.DeviceStatuses.Any(s => s.AreAnyErrors() || s.DeviceMode != DeviceModeManager.DeviceMode);

            // An active emergency stop lights the error LED even when every device is fine.
            isError |= alarmStatus;

            LedMode ledMode = isError ? LedMode.On : LedMode.Off;

            ErrorLed.SetMode(ledMode);
        }

        private void Visualize(NetworkConnectionState state, bool isFinal)
        {
            // Only the LED that names the problem uses problemLedMode; the other network LED is
            // switched off.
            LedMode problemLedMode = (isFinal ? LedMode.On : LedMode.Pulse);

            switch (state)
            {
                case NetworkConnectionState.Ok:
                    InternetLed.SetMode(LedMode.Off);
                    PlatformLed.SetMode(LedMode.Off);
                    break;

                // NoInternet and NoNetwork both light the internet LED; only NoPlatform uses the
                // platform LED.
                case NetworkConnectionState.NoInternet:
                    InternetLed.SetMode(problemLedMode);
                    PlatformLed.SetMode(LedMode.Off);
                    break;

                case NetworkConnectionState.NoNetwork:
                    InternetLed.SetMode(problemLedMode);
                    PlatformLed.SetMode(LedMode.Off);
                    break;

                case NetworkConnectionState.NoPlatform:
                    InternetLed.SetMode(LedMode.Off);
                    PlatformLed.SetMode(problemLedMode);
                    break;

                default:
                    throw new Exception($"Unexpected {nameof(NetworkConnectionState)} Case: {state}");
            }
        }
    }
}
