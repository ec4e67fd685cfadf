/*
 * Implements ICoreService entirely in memory: setters store values in private fields and report
 * Ok, getters return those fields or fixed values, and hardware commands do nothing. State is
 * shared across methods, so a value set through one call is what the matching getter returns; for
 * example SetUserEngineSpeed and GetEngineSpeed both use one engine speed field. Starting the
 * service raises a ClientConnected event and makes IsCoreConnected true, while RunMethod does no
 * work. Per-device serial number arguments are accepted but ignored throughout.
 */
namespace CoreService
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using PelriVel;
	using PelriVel.Services;

	public sealed partial class FakeCoreService : Service, ICoreService
	{
		/// <summary>
		/// Summed by RotateScreen without wrapping, so rotations of 270 and 180 report 450.
		/// </summary>
		private int _screenRotation = 0;
		private int _brightness;
		private DeviceMode _mode;
		private PlayingEntityType _playingEntityType;
		private WallConfiguration _wallConfiguration;

		/// <summary>
		/// Fixed at construction and returned by GetMode alongside the current mode.
		/// </summary>
		private readonly bool _isWallMode;
		private readonly string _defaultPlaylistName;

		private readonly Dictionary<LicenseType, DeviceLicense> _licenses;
		private bool _isActivated;
		private string _playingEntityName = "";
		private string _currentTimeZone = null;

		/// <summary>
		/// Changes only through a SetVolume player command.
		/// </summary>
		private int _volume = 100;

		/// <summary>
		/// Shared by GetEngineSpeed, GetUserEngineSpeed and SetUserEngineSpeed.
		/// </summary>
		private int _engineSpeed = 700;

		private bool _isLocalNtpClientEnabled = false;

		private ColorSettings _colorSettings;

		private bool _isEmergencyStopEnabled = true;

		public FakeCoreService(bool isWallMode, bool isActivated, string defaultPlaylistName = "crm/playlist.txt")
			: base("CoreService", TimeSpan.MaxValue)
		{
			_isWallMode = isWallMode;
			_isActivated = isActivated;
			_defaultPlaylistName = defaultPlaylistName;
			// One license object is stored under all three types until SetLicense or SetLicenses
			// replaces an entry.
			var license = new DeviceLicense(-1);
			_licenses = new Dictionary<LicenseType, DeviceLicense>
			{
				{LicenseType.Demo, license },
				{LicenseType.Sync, license },
				{LicenseType.Time, license }
			};
			// Outside wall mode the configuration stays null until SetWallConfiguration stores
			// one, and GetWallStatus passes it on as is.
			if (isWallMode)
			{
				_wallConfiguration = new WallConfiguration("", 1, 1, Constants.BroadcastDeviceList);
			}
		}

		public event EventHandler<CoreEventArgs> CoreEvent;

		/// <summary>
		/// Connection state follows whether the service is running, and OnStart announces it with a
		/// ClientConnected event.
		/// </summary>
		public bool IsCoreConnected => IsRunning;

		protected override Task OnStart()
		{
			// Both extra arguments are null, so this event carries no message.
			CoreEvent?.Invoke(this, new CoreEventArgs(CoreEventType.ClientConnected, null, null));
			return Task.CompletedTask;
		}

		public void NotifySuccessActivation()
		{
		}

		public void StopWifiHostMode()
		{
		}

		public void Shutdown()
		{
		}

		public void SetScreenPower(bool isScreenOn, string deviceSerialNumber = "")
		{
		}

		public Task<CoreCmdResult> SetDevicePower(bool isPowerOn, IEnumerable<string> deviceSerialNumbers = null) => Task.FromResult(CoreCmdResult.Ok);

		public Task<CoreCmdResult> SetEnginePower(bool isEngineOn, IEnumerable<string> deviceSerialNumbers = null) => Task.FromResult(CoreCmdResult.Ok);

		public void ResetActivation()
		{
			// Nothing but the constructor sets the flag back to true.
			_isActivated = false;
		}

		public void Reboot()
		{
		}

		public Task<int> GetScreenAngle(string deviceSerialNumber = "") => Task.FromResult(_screenRotation);

		public void RotateScreen(int angle, IEnumerable<string> deviceSerialNumbers = null)
		{
			_screenRotation += angle;
		}

		public Task<CoreCmdResult> ToggleDiagnosticScreen(bool isActive, IEnumerable<string> deviceSerialNumbers = null)
		{
			return Task.FromResult(CoreCmdResult.Ok);
		}

		public void SetMode(DeviceMode mode)
		{
			_mode = mode;
		}

		public void SetLicense(LicenseType type, DeviceLicense license) =>
			_licenses[type] = license;

		public void SetClientId(string id)
		{
		}

		public void Dispose()
		{
		}

		public Task<CorePlayingEntity> GetPlayingEntity()
		{
			// The same name fills both name arguments; type and name reflect the last SetPlaylist,
			// PlayMediaOnce, SetCrmPlaylist or single-media command.
			var entity = new CorePlayingEntity(_playingEntityType, _playingEntityName, _playingEntityName);
			return Task.FromResult(entity);
		}

		public Task<(DeviceMode Mode, bool IsWallMode)> GetMode() => Task.FromResult((_mode, _isWallMode));

		public Task<bool> GetActivation() => Task.FromResult(_isActivated);

		public Task<int> GetTemperature() => Task.FromResult(0);

		public Task<float> GetEngineSpeed() => Task.FromResult((float) _engineSpeed);

		/// <summary>
		/// Dictionary indexing throws KeyNotFoundException for a license type not stored in the
		/// constructor or by SetLicense.
		/// </summary>
		public Task<DeviceLicense> GetLicense(LicenseType type) => Task.FromResult(_licenses[type]);

		public Task<CoreCmdResult> SetPlaylist(string playlistPath, DateTimeOffset? time = null,
			int playlistPosition = 0, IEnumerable<string> deviceSerialNumbers = null)
		{
			_playingEntityType = PlayingEntityType.Playlist;
			_playingEntityName = playlistPath;
			return Task.FromResult(CoreCmdResult.Ok);
		}

		public Task<CoreCmdResult> SendPlayerCommand(PlayerCommand command,
			DateTimeOffset? time = null, IEnumerable<string> deviceSerialNumbers = null)
		{
			// Commands whose value starts with the PlaySingleMedia prefix switch to video, taking
			// the media name as the text after the last space.
			if (command.Value.StartsWith(PlayerCommand.PlaySingleMedia("").Value, StringComparison.Ordinal))
			{
				_playingEntityType = PlayingEntityType.Video;
				_playingEntityName = command.Value.Split(' ').Last();
			}

			// SetVolume commands are matched by name, and the text after the last space is parsed
			// as the volume; int.Parse throws if it is not a number.
			if (command.Name == PlayerCommand.SetVolume(0).Name)
			{
				_volume = int.Parse(command.Value.Split(' ').Last());
			}

			return Task.FromResult(CoreCmdResult.Ok);
		}

		public Task<int> GetVolume() => Task.FromResult(_volume);

		public Task<CoreCmdResult> SetWallConfiguration(WallConfiguration configuration)
		{
			_wallConfiguration = configuration;
			return Task.FromResult(CoreCmdResult.Ok);
		}

		public Task<TimeSpan> GetMediaPlaybackTime() => Task.FromResult(TimeSpan.Zero);

		public void Seek(TimeSpan position, DateTimeOffset? time = null)
		{
		}

		public void TogglePlaybackRepeat(bool active)
		{
		}

		/// <summary>
		/// Always reports no child devices, only the stored configuration.
		/// </summary>
		public Task<WallStatus> GetWallStatus() => Task.FromResult(
			new WallStatus(_wallConfiguration, Array.Empty<WallChildDeviceStatus>()));

		public Task<StartBootloadStatus> WriteBootloader(string path, string deviceSerialNumber) => Task.FromResult(StartBootloadStatus.Ok);

		public Task<WriteBootloaderStatus> GetBootloaderStatus() => Task.FromResult(
			new WriteBootloaderStatus(BootloaderStatus.Ok, 0));

		public void PlayServiceMedia(CoreServiceMediaType serviceMediaType, IMediaKind mediaKind = null)
		{
		}

		public Task<CoreCmdResult> StartWallActivation(WallActivationConfig config) => Task.FromResult(CoreCmdResult.Ok);

		public Task<bool> IsLocalNtpClientEnabled()
		{
			return Task.FromResult(_isLocalNtpClientEnabled);
		}

		public Task SetLocalNtpClientEnabled(bool isEnabled)
		{
			_isLocalNtpClientEnabled = isEnabled;
			return Task.CompletedTask;
		}

		public Task<CoreCmdResult> SetOperationMode(DeviceMode mode)
		{
			// SetMode and SetOperationMode write the same field, so GetMode and GetOperationMode
			// agree.
			_mode = mode;
			return Task.FromResult(CoreCmdResult.Ok);
		}

		public Task<DeviceMode> GetOperationMode() => Task.FromResult(_mode);

		public Task<CoreCmdResult> SyncBoxNetworks(SyncNetworksMessage message) => Task.FromResult(CoreCmdResult.Ok);

		protected override Task RunMethod() => Task.CompletedTask;

		public Task<int> GetUserEngineSpeed() => Task.FromResult(_engineSpeed);

		public Task<CoreCmdResult> SetUserEngineSpeed(int engineSpeedRpm,
			IEnumerable<string> deviceSerialNumbers = null)
		{
			// Stores any value without checking the firmware Rpm list; EngineSpeedController does
			// that check before calling.
			_engineSpeed = engineSpeedRpm;
			return Task.FromResult(CoreCmdResult.Ok);
		}

		public Task<CoreCmdResult> SetLicenses(DateTimeOffset date, DeviceLicense timeLicense, DeviceLicense syncLicense, DeviceLicense demoLicense)
		{
			// The date argument is not used.
			SetLicense(LicenseType.Time, timeLicense);
			SetLicense(LicenseType.Sync, syncLicense);
			SetLicense(LicenseType.Demo, demoLicense);

			return Task.FromResult(CoreCmdResult.Ok);
		}

		/// <summary>
		/// Returns false whatever SetEmergencyStopEnabled stored; that flag is read only by
		/// IsEmergencyStopEnabled.
		/// </summary>
		public Task<bool> GetEmergencyStopStatus() => Task.FromResult(false);

		public Task<CoreCmdResult> AddMediaToCoreDatabase(string mediaCoreName) => Task.FromResult(CoreCmdResult.Ok);

		/// <summary>
		/// Switches to the playlist named in the constructor without returning a result.
		/// </summary>
		public void SetCrmPlaylist()
		{
			_playingEntityType = PlayingEntityType.Playlist;
			_playingEntityName = _defaultPlaylistName;
		}

		public Task<FirmwareSettings> GetFirmwareSettings()
		{
			// Built fresh on each call with no brightness values and three fixed speeds; the
			// starting engine speed of 700 is not among them.
			var settings = new FirmwareSettings(DeviceModel.Masterbox, new CoreBrightnessValue[0], new[] { 670, 750, 900 });

			return Task.FromResult(settings);
		}

		/// <summary>
		/// Brightness starts at 0 and is always returned as a non-null value.
		/// </summary>
		public Task<int?> GetBrightness() => Task.FromResult((int?) _brightness);
		public Task<CoreCmdResult> SetBrightness(int value)
		{
			_brightness = value;
			return Task.FromResult(CoreCmdResult.Ok);
		}

		public async Task<string> GetTimeZone()
		{
			// Null, either initially or after SetTimeZone(null), reports the UTC zone identifier.
			return _currentTimeZone ?? TimeZoneInfo.Utc.Id;
		}

		public Task<CoreCmdResult> SetTimeZone(string timeZone)
		{
			_currentTimeZone = timeZone;
			return Task.FromResult(CoreCmdResult.Ok);
		}

		public async Task<(DateTime? lastSyncTime, bool? isSynced)> GetLastSyncDate()
		{
			// Reports the current UTC time as the last sync but always with isSynced false.
			return (DateTime.UtcNow, false);
		}

		public Task<CoreCmdResult> SetColorSettings(ColorSettings colorSettings)
		{
			_colorSettings = colorSettings;
			return Task.FromResult(CoreCmdResult.Ok);
		}

		/// <summary>
		/// Null until SetColorSettings stores a value.
		/// </summary>
		public Task<ColorSettings> GetColorSettings() => Task.FromResult(_colorSettings);

		public Task<CoreCmdResult> EraseWallDevicesContent(IEnumerable<string> deviceSerialNumbers) => Task.FromResult(CoreCmdResult.Ok);

		public Task<bool> IsEmergencyStopEnabled() => Task.FromResult(_isEmergencyStopEnabled);

		public Task<CoreCmdResult> SetEmergencyStopEnabled(bool enabled, IEnumerable<string> deviceSerialNumbers = null)
		{
			_isEmergencyStopEnabled = enabled;
			return Task.FromResult(CoreCmdResult.Ok);
		}

		public Task<CoreCmdResult> PlayMediaOnce(string mediaCoreName, DateTimeOffset? time = null)
		{
			_playingEntityType = PlayingEntityType.Video;
			_playingEntityName = mediaCoreName;
			return Task.FromResult(CoreCmdResult.Ok);
		}

		public Task<ExtendedCorePlayingEntity> GetExtendedPlayingEntity()
		{
			var entity = new ExtendedCorePlayingEntity(_playingEntityType, _playingEntityName,
				_playingEntityName, 0, Utilities.UtcTime);
			return Task.FromResult(entity);
		}
	}
}
