/*
 * Supplies the DeviceType of this device.
 */
namespace PelriVel
{
    public interface IDeviceTypeProvider
    {
        DeviceType DeviceType { get; }
    }
}
