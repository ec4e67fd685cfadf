/*
 * Holds the application settings read from a YAML file: validated intervals and paths, plus a
 * nested settings object per service. FillUpMissingInformation copies shared values into the
 * nested objects that need them: device type, platform endpoint, media path and playlist name.
 * ApplyDistroConfig overrides paths, endpoint, cache folder, Wi-Fi, firmware, device type and
 * release from a distro config, then fills up again so the copies match. ApplyCacheFolderPath
 * prefixes cache-relative paths with CacheFolderPath, so it belongs after ApplyDistroConfig, which
 * may change that folder. The Get methods build per-service configs from the final values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using Box;
using Box.PowerManagement;
using BaseRequestController;
using CoreService;
using PelriVel;
using PelriVel.Box;
using PelriVel.CustomCms;
using PelriVel.Platform;
using PelriVel.Wifi;
using Downloader;
using LogStorage;
using MediaLibrary;
using PlatformService;
using SettingsWebServer;
using SingleAppService;
using Wifi;
using PelriVel.Downloader;
using PelriVel.Webpage;

namespace DorreNex
{
	public class DorreNexConfig : IReadOnlyDorreNexConfig
	{
		/// <summary>
		/// FillUpMissingInformation dereferences the Wi-Fi, media library, space cleaner, wall
		/// manager, connection state and platform service sections, so the file must contain them
		/// or loading throws.
		/// </summary>
		public static DorreNexConfig LoadFromFile(string path)
		{
			var result = Utils.LoadYamlFile<DorreNexConfig>(path);
			result.FillUpMissingInformation();
			return result;
		}

		[Range(0, int.MaxValue)]
		public int RedownloadUriBanCount { get; set; }

		[NonEmptyString]
		public string DeviceTokenPath { get; set; }
		[NonEmptyString]
		public string MessagesFilePath { get; set; }
		[NonEmptyString]
		public string LocalConfigPath { get; set; }
		[NonEmptyString]
		public string MasterboxFirmwareSettingsPath { get; set; }
		[NonEmptyString]
		public string TempWifiConfigPath { get; set; }
		/// <summary>
		/// Has no non-empty rule, but ApplyCacheFolderPath passes it to Path.Combine, which throws
		/// on null.
		/// </summary>
		public string CacheFolderPath { get; set; }
		public string Selrinex4LogPath { get; set; }
		[NonEmptyString]
		public string DistroConfigPath { get; set; }
		[NonEmptyString]
		public string AppPackageUpdatePath { get; set; }
		[NonEmptyString]
		public string MediaInfoRepositoryPath { get; set; }
		[NonEmptyString]
		public string ResetButtonFilePath { get; set; }

		[Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
		public TimeSpan LogStorageSendInterval { get; set; }
		/// <summary>
		/// Unlike the other intervals, this one may be as short as half a second and at most ten
		/// seconds.
		/// </summary>
		[Range(typeof(TimeSpan), "00:00:00.500", "00:00:10")]
		public TimeSpan FastPlaybackUpdateInterval { get; set; }
		[Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
		public TimeSpan PlatformRequestInfoUpdateInterval { get; set; }
		[Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
		public TimeSpan MediaRequestInterval { get; set; }
		[Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
		public TimeSpan PlatformInfoUpdateInterval { get; set; }
		[Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
		public TimeSpan SettingsRequestInterval { get; set; }
		/// <summary>
		/// This is the only interval whose range starts at zero, so activation retries may run with
		/// no pause.
		/// </summary>
		[Range(typeof(TimeSpan), "00:00:00", "00:10:00")]
		public TimeSpan ActivationAttemptInterval { get; set; }
		[Range(typeof(TimeSpan), "00:00:01", "01:00:00")]
		public TimeSpan UpdateScheduleInterval { get; set; }

		public DeviceType DeviceType { get; set; }
		public string SerialNumberFilePath { get; set; }
		public bool TrustExpiredCertificate { get; set; }
		public string ReleaseVersion { get; set; }
		public bool UseFakeCore { get; set; }

		public IrClientConfig IrClientSettigns { get; set; }
		public TimerConfig TimerSettings { get; set; }
		public WebpageConfig WebpageSettings { get; set; }
		public CoreServerConfig CoreServerSettings { get; set; }
		public DownloaderConfig DownloaderSettings { get; set; }
		public LogStorageConfig LogStorageSettings { get; set; }
		public ScheduleRepositoryConfig ScheduleRepositorySettings { get; set; }
		public BaseRequestControllerConfig BaseControllerSettings { get; set; }
		public DownloadManagerConfig DownloadManagerSettings { get; set; }
		public PlatformServiceConfig PlatformServiceSettings { get; set; }
		public BootloaderManagerConfig BootloadManagerSettings { get; set; }
		public AppServiceConfig AppServiceSettings { get; set; }
		public LedServiceConfig LedServiceSettings { get; set; }
		public InstallTimeConfig InstallTimeSettings { get; set; }
		public UpdateNetworkServiceConfig UpdateNetworksSettings { get; set; }
		public FirmwareDownloaderConfig FirmwareDownloadSettings { get; set; }
		public BoxWallActivatorConfig BoxWallActivatorSettings { get; set; }
		public CacheServiceConfig CacheServiceSettings { get; set; }
		public CacheConfig DownloaderCacheSettings { get; set; }
		public CacheConfig PackageCacheSettings { get; set; }
		public WifiManagerConfig WifiManagerSettings { get; set; }
		public MediaLibraryConfig MediaLibrarySettings { get; set; }
		public SpaceCleanerConfig SpaceCleanerSettings { get; set; }
		public WallManagerConfig WallManagerSettings { get; set; }
		public CustomCmsClientConfig CustomCmsClientSettings { get; set; }
		public UdpBroadcastServiceConfig UdpBroadcastServiceSettings { get; set; }
		public PlatformInfoUpdaterConfig PlatformInfoUpdaterSettings { get; set; }
		public PackageUpdateServiceConfig PackageUpdateServiceSettings { get; set; }
		public ConnectionStateServiceConfig ConnectionStateServiceSettings { get; set; }
		public SshTunnelHandlerConfig SshTunnelHandlerSettings { get; set; }
		public WebpageTokenRepositoryConfig WebpageTokenRepositorySettings { get; set; }

		/// <summary>
		/// A null distro config changes nothing, not even the fill-up. Serial and token paths
		/// change only when both the settings folder and the file name are set.
		/// </summary>
		public void ApplyDistroConfig(DistroConfig distroConfig)
		{
			if (distroConfig == null)
			{
				return;
			}

			if (distroConfig.Settings != null && !string.IsNullOrEmpty(distroConfig.Settings.Path))
			{
				if (!string.IsNullOrEmpty(distroConfig.Settings.Serial))
				{
					// For example, settings path "a" and serial "b" give "a/b" on Linux.
					SerialNumberFilePath = Path.Combine(distroConfig.Settings.Path, distroConfig.Settings.Serial);
				}
				if (!string.IsNullOrEmpty(distroConfig.Settings.PlatformToken))
				{
					DeviceTokenPath = Path.Combine(distroConfig.Settings.Path, distroConfig.Settings.PlatformToken);
				}
			}
			if (!string.IsNullOrEmpty(distroConfig.Playlists?.PlaylistsCrm))
			{
				// For example, PlaylistsCrm "crm" on Windows gives "crm\playlist.txt", which the
				// next step turns into "crm/playlist.txt", so the name always uses forward
				// slashes.
				_selrinexPlaylistCoreName = Path.Combine(distroConfig.Playlists?.PlaylistsCrm, "playlist.txt");
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					_selrinexPlaylistCoreName = _selrinexPlaylistCoreName.Replace('\\', '/');
				}
			}

			// The nested sections get the same distro config before the endpoint and cache
			// overrides below, so they do not see those changes through this object.
			FirmwareDownloadSettings.ApplyDistroConfig(distroConfig);
			MediaLibrarySettings.ApplyDistroConfig(distroConfig);

			if (!string.IsNullOrEmpty(distroConfig.PlatformUrl))
			{
				// The new endpoint reaches the Wi-Fi and connection state settings only through
				// the fill-up at the end.
				PlatformServiceSettings.EndPoint = distroConfig.PlatformUrl;
			}
			if (!string.IsNullOrEmpty(distroConfig.Cache))
			{
				CacheFolderPath = distroConfig.Cache;
			}
			if (distroConfig.Wifi != null)
			{
				WifiManagerSettings.EnableWifiNMode = distroConfig.Wifi.EnableWifiNMode;
			}
			if (distroConfig.Firmware != null)
			{
				if (!string.IsNullOrEmpty(distroConfig.Firmware.Pic18f26Path))
				{
					BootloadManagerSettings.BootloaderFilePath = distroConfig.Firmware.Pic18f26Path;
				}
			}

			// Replaces whatever device type the YAML file held. With no type in the distro config,
			// A1Cm4 is used, which also decides whether activation switches Wi-Fi modes.
			if (distroConfig.DeviceType != null)
			{
				DeviceType = (DeviceType) distroConfig.DeviceType;
			}
			else
			{
				DeviceType = DeviceType.A1Cm4;
				Logger.Debug($"Unknown distro-config device type, using default type: {DeviceType}");
			}
			if (distroConfig.Release != null)
			{
				ReleaseVersion = distroConfig.Release;
			}

			// Runs again so the copied device type, endpoint, playlist name and media path match
			// the overrides above.
			FillUpMissingInformation();
		}

		public CoreServiceConfig GetCoreServiceSettings()
		{
			// The playlist name stays "playlist.txt" unless a distro config supplied a CRM
			// playlist folder.
			return new CoreServiceConfig(_selrinexPlaylistCoreName, CoreServerSettings.LogCoreMessages);
		}

		public DbBackupServiceConfig GetBackupServiceSettings()
		{
			// The backup interval is fixed at 60 minutes, not read from the file.
			return new DbBackupServiceConfig(MediaInfoRepositoryPath, TimeSpan.FromMinutes(60));
		}

		public PackageDownloaderConfig GetPackageDownloaderSettings()
		{
			return new PackageDownloaderConfig(PackageUpdateServiceSettings.DownloadFolderPath, PackageUpdateServiceSettings.UpdateInterval);
		}

		public FirmwareSettingsManagerConfig GetFirmwareSettingsManagerSettings()
		{
			return new FirmwareSettingsManagerConfig(MasterboxFirmwareSettingsPath, DeviceType);
		}

		public DeviceInfoProviderConfig GetDeviceInfoProviderSettings()
		{
			return new DeviceInfoProviderConfig(SerialNumberFilePath, ReleaseVersion);
		}

		/// <summary>
		/// SpaceCleaner copies the media path only after the media library section has taken any
		/// distro override, so repeating this call is harmless.
		/// </summary>
		public void FillUpMissingInformation()
		{
			FillUpWifiManagerConfig();
			FillUpMediaLibraryConfig();
			FillUpSpaceCleanerConfig();
			FillUpWallManagerConfig();
			FillUpConnectionStateServiceConfig();
		}

		private void FillUpWifiManagerConfig()
		{
			WifiManagerSettings.DeviceType = DeviceType;
			WifiManagerSettings.PlatformUrl = PlatformServiceSettings.EndPoint;
		}

		private void FillUpConnectionStateServiceConfig()
		{
			ConnectionStateServiceSettings.PlatformUrl = PlatformServiceSettings.EndPoint;
		}

		private void FillUpSpaceCleanerConfig()
		{
			SpaceCleanerSettings.MediaPath = MediaLibrarySettings.MediaPath;
		}

		private void FillUpMediaLibraryConfig()
		{
			MediaLibrarySettings.CrmPlaylistCoreName = _selrinexPlaylistCoreName;
		}

		private void FillUpWallManagerConfig()
		{
			WallManagerSettings.DeviceType = DeviceType;
		}

		/// <summary>
		/// Each cache-relative value is combined with the current folder. A value that is already
		/// rooted comes back unchanged from Path.Combine.
		/// </summary>
		public void ApplyCacheFolderPath()
		{
			var cacheFolderPath = CacheFolderPath;
			MediaInfoRepositoryPath = Path.Combine(cacheFolderPath, MediaInfoRepositoryPath);
			AppPackageUpdatePath = Path.Combine(cacheFolderPath, AppPackageUpdatePath);
			PackageCacheSettings.ApplyCacheFolderPath(cacheFolderPath);
			DownloaderCacheSettings.ApplyCacheFolderPath(cacheFolderPath);
			PackageUpdateServiceSettings.ApplyCacheFolderPath(cacheFolderPath);
			DownloadManagerSettings.TempDownloadFolderPath = Path.Combine(cacheFolderPath, DownloadManagerSettings.TempDownloadFolderPath);
			LogStorageSettings.AnalyticReportStorageSettings.StoragePath = Path.Combine(cacheFolderPath, LogStorageSettings.AnalyticReportStorageSettings.StoragePath);
			LogStorageSettings.MessageLogStorageSettings.StoragePath = Path.Combine(cacheFolderPath, LogStorageSettings.MessageLogStorageSettings.StoragePath);
		}

		/// <summary>
		/// Default used when no distro config sets a CRM playlist folder.
		/// </summary>
		private string _selrinexPlaylistCoreName = "playlist.txt";
	}
}
