/*
 * Handles two device-level operations. EraseContent erases media, first on the listed wall devices
 * when the device is a Box, and plays a success or error media clip. ResetDevice returns the
 * device to an unregistered state by resetting each injected subsystem in a fixed sequence, ending
 * with deactivation. The handler holds no state of its own beyond the injected services.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Box;
using PelriVel.Wifi;

namespace Wifi
{
    public class DeviceResetHandler : IDeviceResetHandler, IResetable
    {
        public IDeviceTypeProvider DeviceTypeProvider { get; }
        public IScheduleRepository ScheduleRepository { get; }
        public IDeviceModeManager DeviceModeManager { get; }
        public IDeviceActivator DeviceActivator { get; }
        public ILicenseManager LicenseManager { get; }
        public IMediaLibrary MediaLibrary { get; }
        public IWifiManager WifiManager { get; }
        public IWallManager WallManager { get; }
        public ICoreService CoreService { get; }
        public IMediaPlayer MediaPlayer { get; }
        public ILedService LedService { get; }

        public DeviceResetHandler(IDeviceActivator deviceActivator,
            IMediaLibrary mediaLibrary,
            IWifiManager wifiManager,
            ILedService ledService,
            IDeviceModeManager deviceModeManager,
            ILicenseManager licenseManager,
            IWallManager wallManager,
            ICoreService coreService,
            IScheduleRepository scheduleRepository,
            IDeviceTypeProvider deviceTypeProvider,
            IMediaPlayer mediaPlayer)
        {
            DeviceTypeProvider = deviceTypeProvider;
            ScheduleRepository = scheduleRepository;
            DeviceModeManager = deviceModeManager;
            DeviceActivator = deviceActivator;
            LicenseManager = licenseManager;
            MediaLibrary = mediaLibrary;
            WifiManager = wifiManager;
            WallManager = wallManager;
            CoreService = coreService;
            LedService = ledService;
            MediaPlayer = mediaPlayer;
        }

        /// <summary>
        /// Remote erase happens only for a Box with at least one serial number; a null or empty
        /// list skips it and only the local library is cleared.
        /// </summary>
        public async Task<Result> EraseContent(System.Collections.Generic.IEnumerable<string> deviceSerialNumbers)
        {
            Logger.Info("Erase content");

            if (DeviceTypeProvider.DeviceType == DeviceType.Box && deviceSerialNumbers != null && deviceSerialNumbers.Any())
            {
                var coreResult = await CoreService.EraseWallDevicesContent(deviceSerialNumbers).ConfigureAwait(false);
                // On a core failure the local library is left untouched and the core result is
                // converted and returned.
                if (coreResult != CoreCmdResult.Ok)
                {
                    MediaPlayer.PlayServiceMedia(CoreServiceMediaType.UnknownError, ErrorMediaKind.Default);
                    return coreResult.ToResult();
                }
            }

            MediaLibrary.ClearAll();

            MediaPlayer.PlayServiceMedia(CoreServiceMediaType.Success, SuccessMediaKind.Default);

            return Result.Ok();
        }

        /// <summary>
        /// Plays the reset animation first, switches to Registration mode, then clears schedules,
        /// licences, media, network, NTP and wall settings; activation is reset last.
        /// </summary>
        public async Task ResetDevice()
        {
            Logger.Info("Reset device");

            await LedService.PlayResetAnimation().ConfigureAwait(false);
            await DeviceModeManager.SetDeviceMode(DeviceMode.Registration).ConfigureAwait(false);
            // ScheduleRepository must also implement IResetable, or this cast throws
            // InvalidCastException.
            await ((IResetable) ScheduleRepository).ResetDevice().ConfigureAwait(false);
            // Both Time and Demo licences are set to the expired licence rather than removed.
            LicenseManager.SetLicense(LicenseType.Time, DeviceLicense.ExpiredLicense);
            LicenseManager.SetLicense(LicenseType.Demo, DeviceLicense.ExpiredLicense);
            MediaLibrary.ClearAll();
            WifiManager.SaveIpSettings(IpSettingsConfig.DhcpConfig);
            WifiManager.SaveProxySettings(null);
            await CoreService.SetLocalNtpClientEnabled(false).ConfigureAwait(false);
            // An empty name, zero for both numeric arguments and no serial numbers.
            var emptyWallConfig = new WallConfiguration("", 0, 0, Array.Empty<string>());
            await WallManager.SetWallConfiguration(emptyWallConfig).ConfigureAwait(false);
            if (WifiManager.GetKnownUserNetworks().Any())
            {
                // Clear uses its default, which keeps the service network, so the device can still
                // join it after reset.
                WifiManager.Config.Clear();
                WifiManager.SaveNetworkConfig();
            }
            DeviceActivator.ResetActivation();
        }
    }
}
