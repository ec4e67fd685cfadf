/*
 * Activates this device with an email, trying first over the networks it already knows and then
 * over the SSID and password in the activation config. It validates the request and plays waiting,
 * success or error media. It backs up the Wi-Fi configuration before changing anything and
 * restores it on exit. Any exception is turned into a DbFailed response.
 */
using PelriVel;
using System;
using System.Linq;
using System.Threading.Tasks;
using PelriVel.Wifi;

namespace Box
{
    public class DeviceWallActivator : IDeviceWallActivator
    {
        private readonly IReadOnlyDorreNexLocalConfig _localConfig;

        public IWifiManager WifiManager { get; }
        public IMediaPlayer MediaPlayer { get; }
        public IDeviceActivator DeviceActivator { get; }
        public IDeviceInfoProvider DeviceInfoProvider { get; }
        public string TempWifiConfigPath { get; }

        public DeviceWallActivator(
            IDeviceActivator deviceActivator,
            IWifiManager wifiManager,
            IMediaPlayer mediaPlayer,
            IDeviceInfoProvider deviceInfoProvider,
            IReadOnlyDorreNexLocalConfig localConfig,
            string tempWifiConfigPath)
        {
            DeviceActivator = deviceActivator;
            WifiManager = wifiManager;
            MediaPlayer = mediaPlayer;
            DeviceInfoProvider = deviceInfoProvider;
            TempWifiConfigPath = tempWifiConfigPath;
            _localConfig = localConfig;
        }

        public async Task<ActivationResponse> Activate(WallActivationConfig config)
        {
            // Set only after BackupConfig returns, so the finally block restores the backup only
            // when one was taken.
            var configBackedUp = false;
            try
            {
                if (config == null)
                {
                    Logger.Info("Can't activate - config is null!");
                    return new ActivationResponse(ActivationResult.Bad, "Activation config is null!");
                }

                // All three values must be non-empty, because the fallback attempt builds a
                // network from the SSID and password.
                if (string.IsNullOrEmpty(config.Email) || string.IsNullOrEmpty(config.Ssid) || string.IsNullOrEmpty(config.Password))
                {
                    Logger.Info("Incorrect start wall activation arguments");
                    return new ActivationResponse(ActivationResult.Bad, "incorrect arguments");
                }

                // Activating again with the same email is refused: the success media plays, but
                // the response is Bad.
                if ((DeviceInfoProvider.GetActivationStatus() == DeviceActivationStatus.Ok) && (_localConfig.Email == config.Email))
                {
                    Logger.Info("Skip wall activation, because device is already activated with the same email");
                    MediaPlayer.PlayServiceMedia(CoreServiceMediaType.Success, SuccessMediaKind.Activation);
                    return new ActivationResponse(ActivationResult.Bad, "Device is already activated with the same email");
                }

                Logger.Info("Start wall activation");

                MediaPlayer.PlayServiceMedia(CoreServiceMediaType.WaitingScreen, WaitMediaKind.Activation);
                WifiManager.BackupConfig(TempWifiConfigPath);
                configBackedUp = true;

                // Each of the up to two activation attempts gets this timeout.
                TimeSpan platformConnectTimeout = TimeSpan.FromMinutes(1);

                // The attempt over known networks runs only if there are any; a non-Ok result
                // falls through to the supplied network instead of being returned.
                if (WifiManager.GetKnownUserNetworks().Any())
                {
                    Logger.Info("Try to activate without connection to masterbox hotspot");
                    var res = await DeviceActivator.ActivateDevice(config.Email, platformConnectTimeout).ConfigureAwait(false);

                    if (res.Result == ActivationResult.Ok)
                    {
                        Logger.Info($"Wall activation result: {res.Result}");
                        return res;
                    }
                }

                // Clears the current networks so that only the supplied WPA2 network is
                // configured; the backup is restored in finally.
                WifiManager.Config.Clear(false);
                var networkConfig = new Wpa2NetworkConfig(config.Ssid, config.Password, false);
                WifiManager.AddNetwork(networkConfig);
                var result = await DeviceActivator.ActivateDevice(config.Email, platformConnectTimeout).ConfigureAwait(false);
                Logger.Info($"Wall activation result: {result.Result}");
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error($"Wall activation error: {ex.Message} {ex.StackTrace}");
                MediaPlayer.PlayServiceMedia(CoreServiceMediaType.UnknownError, ErrorMediaKind.Activation);
                // This media and response cover exceptions only; a non-Ok result from
                // ActivateDevice is returned as it is.
                return new ActivationResponse(ActivationResult.DbFailed, ex.Message);
            }
            finally
            {
                if (configBackedUp)
                {
                    // Restores the backed-up Wi-Fi configuration whichever way the method exits.
                    RecoverWifiConfig();
                }
            }
        }

        public void RecoverWifiConfig() => WifiManager.RecoverConfig(TempWifiConfigPath);
    }
}
