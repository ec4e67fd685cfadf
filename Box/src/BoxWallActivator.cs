/*
 * Starts wall activation on the core with the current network's SSID and password, then switches
 * Wi-Fi to hotspot mode for HotspotTimeout and afterwards sets back the mode saved at the start.
 */
using System;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Box;
using PelriVel.Wifi;

namespace Box
{
    public sealed class BoxWallActivator : IBoxWallActivator
    {
        /// <summary>
        /// Mode to restore afterwards; a call that starts while another is running reuses the saved
        /// mode rather than reading Hotspot as its starting mode. Cleared in finally.
        /// </summary>
        private WifiMode? _startMode;

        public IWifiManager WifiManager { get; }
        public ICoreService CoreService { get; }
        public TimeSpan HotspotTimeout { get; }

        public BoxWallActivator(IWifiManager wifiManager, ICoreService coreService, BoxWallActivatorConfig config)
        {
            WifiManager = wifiManager;
            CoreService = coreService;
            HotspotTimeout = config.HotspotTimeout;
        }

        public async Task ActivateWall(string email)
        {
            try
            {
                Logger.Info("Start wall activation");
                WifiMode mode = _startMode ?? WifiManager.Mode;
                _startMode = mode;

                INetworkConfig hotspotNetwork = WifiManager.GetCurrentNetwork();

                // Without network details nothing is sent to the core and the Wi-Fi mode is left
                // as it was.
                if (hotspotNetwork == null)
                {
                    Logger.Error("Can't get hotspot network params");
                    return;
                }

                WallActivationConfig activationConfig = new WallActivationConfig(
                    email: email,
                    ssid: hotspotNetwork?.Ssid ?? "",
                    password: hotspotNetwork?.Password ?? ""
                );

                await CoreService.StartWallActivation(activationConfig).ConfigureAwait(false);

                await WifiManager.SetMode(WifiMode.Hotspot).ConfigureAwait(false);

                // The hotspot stays up for the full HotspotTimeout before the saved mode is set
                // again.
                await Task.Delay(HotspotTimeout).ConfigureAwait(false);

                await WifiManager.SetMode(mode).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Cancellation is swallowed silently above; any other error is only logged here.
                Logger.Warn("Wall activation error: " + ex.Message);
            }
            finally
            {
                _startMode = null;
            }
        }
    }
}
