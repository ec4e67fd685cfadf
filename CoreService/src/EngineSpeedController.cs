/*
 * Keeps the user-selected engine speed in step with the core service, checking requests against
 * the firmware RPM list. On a Box device Initialize skips the read, leaving TargetEngineSpeed
 * null, and GetEngineSpeed returns null without asking the core.
 */
namespace CoreService
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using PelriVel;
	using PelriVel.Services;

	public class EngineSpeedController : IEngineSpeedController, IInitializable
	{
		public ICoreService CoreService { get; }

		public IDeviceTypeProvider DeviceTypeProvider { get; }

		public IFirmwareSettingsManager FirmwareSettingsManager { get; }

		public IReadOnlyList<int> AvailableEngineSpeeds
		{
			// A list with fewer than two speeds offers no choice, so it is reported as empty.
			get => FirmwareSettingsManager.FirmwareSettings.Rpm.Count > 1 ?
				FirmwareSettingsManager.FirmwareSettings.Rpm : new int[0];
		}

		public int? TargetEngineSpeed { get; private set; }

		public EngineSpeedController(ICoreService coreService,
			IDeviceTypeProvider deviceTypeProvider,
			IFirmwareSettingsManager firmwareSettingsManager)
		{
			CoreService = coreService;
			DeviceTypeProvider = deviceTypeProvider;
			FirmwareSettingsManager = firmwareSettingsManager;
		}

		public async Task Initialize()
		{
			if (DeviceTypeProvider.DeviceType != DeviceType.Box)
			{
				TargetEngineSpeed = await CoreService.GetUserEngineSpeed().ConfigureAwait(false);
			}
		}

		public async Task<CoreCmdResult> SetUserEngineSpeed(int engineSpeedRpm)
		{
			// Validates against the full Rpm list, not AvailableEngineSpeeds; with speeds 670, 750
			// and 900, a request for 800 returns InvalidArgument without reaching the core.
			if (!FirmwareSettingsManager.FirmwareSettings.Rpm.Contains(engineSpeedRpm))
			{
				return CoreCmdResult.InvalidArgument;
			}
			var result = await CoreService.SetUserEngineSpeed(engineSpeedRpm).ConfigureAwait(false);
			if (result == CoreCmdResult.Ok)
			{
				TargetEngineSpeed = engineSpeedRpm;
			}
			return result;
		}

		public async Task<float?> GetEngineSpeed()
		{
			if (DeviceTypeProvider.DeviceType == DeviceType.Box)
			{
				return null;
			}
			return await CoreService.GetEngineSpeed().ConfigureAwait(false);
		}
	}
}
