/*
 * Supplies the device identifier as a string.
 */
namespace PelriVel
{
    public interface IDeviceIdProvider
    {
        string DeviceId { get; }
    }
}
