/*
 * Gathers device state from many injected managers into a DeviceInfo object and reports activation
 * status. The serial number, CRM package version and hidden-network support are computed once in
 * the constructor and then stay fixed. GetDeviceInfo queries the managers afresh on every call.
 * Activation is held in a private flag that only Initialize and UpdateActivationInfo refresh from
 * the core service, so status reads as Error until one of them has completed.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Platform;
using PelriVel.Services;
using PelriVel.Wifi;

namespace DorreNex
{
    public class DeviceInfoProvider : IDeviceInfoProvider, IInitializable, ISerialNumberProvider, IActivationStatusProvider
    {
        /// <summary>
        /// GetActivationStatus reads this without calling the core service, so the value is only as
        /// fresh as the last refresh.
        /// </summary>
        private bool _isActivated;

        public string SerialNumber { get; }
        public bool HiddenNetworksAvailable { get; }
        public string CrmPackageVersion { get; }
        /// <summary>
        /// Read through LocalConfig on each access rather than captured here, so it follows later
        /// changes to the local config.
        /// </summary>
        public string DeviceId => LocalConfig.DeviceId;
        
        public ICoreService CoreService { get; }

        public IMediaPlayer MediaPlayer { get; }
        public IColorSettingsManager ColorSettingsManager { get; }

        public IMediaLibrary MediaLibrary { get; }
        public IWifiManager WifiManager { get; }
        public ISpaceCleaner SpaceCleaner { get; }
        public IReadOnlyDorreNexLocalConfig LocalConfig { get; }
        public IHardwareErrorManager HardwareErrorManager { get; }
        public ILicenseManager LicenseManager { get; }
        public IPackageManager PackageManager { get; }
        public IDeviceModeManager DeviceModeManager { get; }
        public IFirmwareSettingsManager FirmwareSettingsManager { get; }
        public IEngineSpeedController EngineSpeedController { get; }
        public IDeviceTypeProvider DeviceTypeProvider { get; }

        public PlatformRequestInfoService PlatformRequestInfoService { get; }

        public DeviceInfoProvider(ICoreService coreService, IMediaLibrary mediaLibrary,
            ISpaceCleaner spaceCleaner, IWifiManager wifiManager, IHardwareErrorManager hardwareErrorManager,
            ILicenseManager licenseManager, PlatformRequestInfoService platformRequestInfoService,
            IPackageManager packageManager, IDeviceModeManager deviceModeManager, IReadOnlyDorreNexLocalConfig localConfig,
            IMediaPlayer mediaPlayer, IColorSettingsManager colorSettingsManager, IFirmwareSettingsManager firmwareSettingsManager,
            IEngineSpeedController engineSpeedController, IDeviceTypeProvider deviceTypeProvider,
            DeviceInfoProviderConfig config)
        {
            CoreService = coreService;
            SpaceCleaner = spaceCleaner;
            WifiManager = wifiManager;
            MediaLibrary = mediaLibrary;
            LicenseManager = licenseManager;
            PlatformRequestInfoService = platformRequestInfoService;
            PackageManager = packageManager;
            DeviceModeManager = deviceModeManager;
            MediaPlayer = mediaPlayer;
            ColorSettingsManager = colorSettingsManager;
            FirmwareSettingsManager = firmwareSettingsManager;
            EngineSpeedController = engineSpeedController;
            DeviceTypeProvider = deviceTypeProvider;

            LocalConfig = localConfig;
            HardwareErrorManager = hardwareErrorManager;
            
            // These three calls must come after the assignments above, because GetCrmVersion uses
            // PackageManager and GetHiddenNetworkAvailability uses DeviceTypeProvider; moving them
            // earlier would dereference unassigned properties.
            SerialNumber = GetSerialNumber(config.SerialNumberFilePath);
            CrmPackageVersion = GetCrmVersion();
            HiddenNetworksAvailable = GetHiddenNetworkAvailability(config.ReleaseVersion);
        }

        public async Task Initialize()
        {
            _isActivated = await CoreService.GetActivation().ConfigureAwait(false);
        }

        /// <summary>
        /// Browser players always allow hidden networks; otherwise the major part of the release
        /// version must parse and be at least 6, e.g. "6.2.1" gives true, "5.9" or "beta" gives
        /// false.
        /// </summary>
        private bool GetHiddenNetworkAvailability(string releaseVersion)
        {
            if (DeviceTypeProvider.DeviceType == DeviceType.BrowserPlayer)
            {
                return true;
            }

            if (string.IsNullOrEmpty(releaseVersion))
            {
                return false;
            }

            // Only the text before the first dot is parsed, and a version with no dot is parsed
            // whole, so "7" gives 7.
            var majorVersion = releaseVersion.Split('.')[0];
            if (!int.TryParse(majorVersion, out var major))
            {
                return false;
            }

            return major >= 6;
        }

        private string GetCrmVersion()
        {
            // Takes the first installed package named exactly welneren-crm; when none matches, the
            // version becomes an empty string rather than null.
            var crmPackage = PackageManager.GetInstalledPackages(true).FirstOrDefault(p => p.Name == "welneren-crm");
            return crmPackage?.Version ?? "";
        }
        
        /// <summary>
        /// Runs the same query as Initialize, so a change in activation after startup can be picked
        /// up.
        /// </summary>
        public async Task UpdateActivationInfo()
        {
            _isActivated = await CoreService.GetActivation().ConfigureAwait(false);
        }
        
        /// <summary>
        /// Функция для сбора информации об устройстве.
        /// </summary>
        public IDeviceInfo GetDeviceInfo()
        {
            var spaceInfo = SpaceCleaner.GetSpaceInfo();

            // When no target speed is set, the first entry of AvailableEngineSpeeds is reported
            // instead.
            var engineSpeed = EngineSpeedController.TargetEngineSpeed ?? EngineSpeedController.AvailableEngineSpeeds[0];

            // Every value is read at call time, so two calls may differ; installed packages are
            // queried again here, independently of the CRM version captured at construction.
            return new DeviceInfo(
                MediaLibrary.Media.Count(),
                spaceInfo.Free,
                spaceInfo.Total,
                WifiManager.MacAddress,
                PlatformRequestInfoService.LastSuccessfulRequest,
                GetActivationInfo(),
                PackageManager.GetInstalledPackages(true),
                HardwareErrorManager.HardwareErrors,
                HardwareErrorManager.RayErrors,
                SerialNumber,
                LocalConfig.DeviceId,
                LicenseManager.GetLicense(LicenseType.Demo),
                LicenseManager.GetLicense(LicenseType.Sync),
                LicenseManager.GetLicense(LicenseType.Time),
                WifiManager.Mode,
                DeviceModeManager.DeviceMode,
                MediaPlayer.Volume,
                ColorSettingsManager.Brightness,
                ColorSettingsManager.BrightnessLevels.Select(l => l.Value),
                FirmwareSettingsManager.FirmwareSettings.DeviceModel,
                ColorSettingsManager.ColorSettings,
                EngineSpeedController.AvailableEngineSpeeds,
                engineSpeed);
        }

        private DeviceActivationInfo GetActivationInfo()
        {
            // Combines the stored activation flag with the email currently held in the local
            // config.
            var activationStatus = GetActivationStatus();
            var email = LocalConfig.Email;
            return new DeviceActivationInfo(activationStatus, email);
        }

        private string GetSerialNumber(string serialNumberFilePath)
        {
            // On Windows NT the file is not read and fixed text is returned; on any other platform
            // the file content is trimmed, and a missing file yields "-".
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                    return "WinEmulation";
                default:
                    return File.Exists(serialNumberFilePath) ? File.ReadAllText(serialNumberFilePath).Trim() : "-";
            }
        }

        public DeviceActivationStatus GetActivationStatus()
        {
            return _isActivated ? DeviceActivationStatus.Ok : DeviceActivationStatus.Error;
        }
    }

    /// <summary>
    /// Carries inputs the provider uses once, at construction: the serial number file location and
    /// the release version for the hidden-network check.
    /// </summary>
    public sealed class DeviceInfoProviderConfig
    {
        public string SerialNumberFilePath { get; }
        public string ReleaseVersion { get; }

        public DeviceInfoProviderConfig(string serialNumberFilePath, string releaseVersion)
        {
            SerialNumberFilePath = serialNumberFilePath;
            ReleaseVersion = releaseVersion;
        }
    }
}
