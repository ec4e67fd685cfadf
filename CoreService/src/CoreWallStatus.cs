/*
 * Maps a JSON wall status to WallStatus and back: ToWallStatus builds the configuration from the
 * name, size and device names, in DeviceStatus order, and converts each device entry.
 * FromWallConfiguration creates a name-only entry per serial number, so every device starts with
 * zero status and no errors.
 */
namespace CoreService
{
	using System.Collections.Generic;
	using System.Linq;
	using PelriVel;
	using Newtonsoft.Json;

	internal class CoreWallStatus
	{
		public string Name { get; }

		public int Width { get; }

		public int Height { get; }

		public IReadOnlyList<CoreWallDeviceStatus> DeviceStatus { get; }

		[JsonConstructor]
		public CoreWallStatus(string name, int width, int height,
			IEnumerable<CoreWallDeviceStatus> deviceStatus)
		{
			// A null name becomes an empty string, and below, null devices become an empty list.
			Name = name ?? "";
			Width = width;
			Height = height;
			DeviceStatus = deviceStatus?.ToList() ?? new List<CoreWallDeviceStatus>() ;
		}

		public WallStatus ToWallStatus()
		{
			var deviceSerialNumbers = DeviceStatus.Select(d => d.Name).ToList();
			var childDeviceStatus = DeviceStatus.Select(d => d.ToWallDeviceStatus()).ToList();
			var configuration = new WallConfiguration(Name, Width, Height, deviceSerialNumbers);
			return new WallStatus(configuration, childDeviceStatus);
		}

		public static CoreWallStatus FromWallConfiguration(WallConfiguration configuration)
		{
			return new CoreWallStatus(
				configuration.Name,
				configuration.Width,
				configuration.Height,
				configuration.DeviceSerialNumbers.Select(sn => new CoreWallDeviceStatus(sn)));
		}
	}
}
