/*
 * Front for commands sent to the core. Most methods are asynchronous and return a CoreCmdResult or
 * a read value, while void ones such as Reboot, Shutdown and RotateScreen give the caller nothing
 * to await. Many commands take an optional list of device serial numbers or a single serial
 * number, defaulting to null or an empty string. Playback-related calls take an optional
 * DateTimeOffset time. Core connection state comes from ICoreStatusProvider.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelriVel.Services;
using Newtonsoft.Json.Linq;

namespace PelriVel
{
    public interface ICoreService : ICoreStatusProvider, IService, IInitializable, IDisposable
    {
        event EventHandler<CoreEventArgs> CoreEvent;

        Task<int> GetScreenAngle(string deviceSerialNumber = "");

        void Reboot();

        void ResetActivation();

        void SetClientId(string id);

        Task<CoreCmdResult> SetColorSettings(ColorSettings colorSettings);

        Task<ColorSettings> GetColorSettings();

        Task<CoreCmdResult> SetOperationMode(DeviceMode mode);

        Task<DeviceMode> GetOperationMode();

        /// <summary>
        /// This is void, unlike ToggleDiagnosticScreen, so no result comes back for the rotation.
        /// </summary>
        void RotateScreen(int angle, IEnumerable<string> deviceSerialNumbers = null);

        void NotifySuccessActivation();

        void Shutdown();

        void StopWifiHostMode();

        /// <summary>
        /// mediaKind defaults to null, so a caller may pass only the service screen.
        /// </summary>
        void PlayServiceMedia(CoreServiceMediaType serviceMediaType, IMediaKind mediaKind = null);

        Task<CoreCmdResult> ToggleDiagnosticScreen(bool isActive, IEnumerable<string> deviceSerialNumbers = null);
        void TogglePlaybackRepeat(bool active);
        void Seek(TimeSpan position, DateTimeOffset? time = null);
        Task<CorePlayingEntity> GetPlayingEntity();
        Task<ExtendedCorePlayingEntity> GetExtendedPlayingEntity();
        Task<bool> GetActivation();
        Task<int> GetTemperature();
        Task<float> GetEngineSpeed();
        Task<int> GetUserEngineSpeed();
        Task<CoreCmdResult> SetUserEngineSpeed(int engineSpeedRpm, IEnumerable<string> deviceSerialNumbers = null);
        void SetLicense(LicenseType type, DeviceLicense license);
        Task<DeviceLicense> GetLicense(LicenseType type);
        Task<WallStatus> GetWallStatus();
        Task<CoreCmdResult> SetWallConfiguration(WallConfiguration configuration);
        /// <summary>
        /// time defaults to null and playlistIndex to 0, so a plain call passes only the playlist
        /// path.
        /// </summary>
        Task<CoreCmdResult> SetPlaylist(string playlistPath, DateTimeOffset? time = null, int playlistIndex = 0, IEnumerable<string> deviceSerialNumbers = null);
        void SetCrmPlaylist();
        Task<CoreCmdResult> SendPlayerCommand(PlayerCommand command, DateTimeOffset? time = null,
            IEnumerable<string> deviceSerialNumbers = null);
        /// <summary>
        /// A date and all three licenses travel in one awaited call. SetLicense, by contrast, sets
        /// one LicenseType at a time and returns nothing.
        /// </summary>
        Task<CoreCmdResult> SetLicenses(DateTimeOffset date, DeviceLicense timeLicense, DeviceLicense syncLicense,
            DeviceLicense demoLicense);
        Task<bool> IsLocalNtpClientEnabled();
        Task SetLocalNtpClientEnabled(bool isEnabled);
        Task<bool> GetEmergencyStopStatus();
        Task<int> GetVolume();
        Task<TimeSpan> GetMediaPlaybackTime();
        Task<CoreCmdResult> StartWallActivation(WallActivationConfig config);
        Task<CoreCmdResult> SyncBoxNetworks(SyncNetworksMessage message);
        Task<CoreCmdResult> SetDevicePower(bool isPowerOn, IEnumerable<string> deviceSerialNumbers = null);
        Task<CoreCmdResult> SetEnginePower(bool isEngineOn, IEnumerable<string> deviceSerialNumbers = null);
        void SetScreenPower(bool isScreenOn, string deviceSerialNumber = "");
        /// <summary>
        /// This returns a StartBootloadStatus; the later state is read with GetBootloaderStatus,
        /// which takes no serial number.
        /// </summary>
        Task<StartBootloadStatus> WriteBootloader(string path, string deviceSerialNumber);
        Task<WriteBootloaderStatus> GetBootloaderStatus();
        Task<CoreCmdResult> AddMediaToCoreDatabase(string mediaCoreName);
        Task<FirmwareSettings> GetFirmwareSettings();
        /// <summary>
        /// Returns int?, so null is a possible answer distinct from a brightness of 0.
        /// </summary>
        Task<int?> GetBrightness();
        Task<CoreCmdResult> SetBrightness(int value);
        /// <summary>
        /// Unlike most serial-number lists here, this one has no default and must be passed.
        /// </summary>
        Task<CoreCmdResult> EraseWallDevicesContent(IEnumerable<string> deviceSerialNumbers);
        Task<bool> IsEmergencyStopEnabled();
        Task<CoreCmdResult> SetEmergencyStopEnabled(bool enabled, IEnumerable<string> deviceSerialNumbers = null);
        Task<string> GetTimeZone();
        Task<CoreCmdResult> SetTimeZone(string timeZone);
        /// <summary>
        /// Both members of the returned tuple are nullable, so either one can be null independently
        /// of the other.
        /// </summary>
        Task<(DateTime? lastSyncTime, bool? isSynced)> GetLastSyncDate();
        Task<CoreCmdResult> PlayMediaOnce(string mediaCoreName, DateTimeOffset? time = null);
    }
}
