/*
 * Supplies the DeviceModel of the device.
 */
namespace PelriVel
{
	public interface IDeviceModelProvider
	{
        DeviceModel DeviceModel { get; }

    }
}
