/*
 * Tracks the device mode: Initialize reads it from the core service, and SetDeviceMode core events
 * or successful SetDeviceMode calls update it, raising DeviceModeChanged only when the value
 * changes.
 */
namespace CoreService
{
	using System;
	using System.Threading.Tasks;
	using PelriVel;
	using PelriVel.Services;

	public class DeviceModeManager : IDeviceModeManager, IInitializable
	{
		public ICoreService CoreService { get; }

		public DeviceMode DeviceMode { get; private set; }

		public IDeviceTypeProvider DeviceTypeProvider { get; }

		public DeviceModeManager(ICoreService coreService, IDeviceTypeProvider deviceTypeProvider)
		{
			CoreService = coreService;
			DeviceTypeProvider = deviceTypeProvider;
			CoreService.CoreEvent += OnSetDeviceMode;
		}

		public async Task Initialize()
		{
			// Assigns directly, so the initial read never raises DeviceModeChanged.
			DeviceMode = await CoreService.GetOperationMode().ConfigureAwait(false);
		}

		private void OnSetDeviceMode(object sender, CoreEventArgs e)
		{
			if (e.EventType != CoreEventType.SetDeviceMode)
			{
				return;
			}

			// The message value must be an integer string; int.Parse throws otherwise.
			UpdateDeviceMode((DeviceMode) int.Parse(e.Message.Value));
		}

		private void UpdateDeviceMode(DeviceMode newDeviceMode)
		{
			if (DeviceMode == newDeviceMode)
			{
				return;
			}

			DeviceMode = newDeviceMode;
			DeviceModeChanged?.Invoke(this, DeviceMode);
		}

		public async Task<CoreCmdResult> SetDeviceMode(DeviceMode mode)
		{
			// On a Box the command is always sent, even when the cached mode already matches.
			if (DeviceMode == mode && DeviceTypeProvider.DeviceType != DeviceType.Box)
			{
				return CoreCmdResult.Ok;
			}

			var result = await CoreService.SetOperationMode(mode).ConfigureAwait(false);
			if (result == CoreCmdResult.Ok)
			{
				UpdateDeviceMode(mode);
			}
			return result;
		}

		public event EventHandler<DeviceMode> DeviceModeChanged;
	}
}
