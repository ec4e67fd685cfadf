/*
 * Supplies one device type, fixed at construction, through IDeviceTypeProvider.
 */
namespace PelriVel
{
  public sealed class DeviceTypeProvider : IDeviceTypeProvider
  {
    public DeviceType DeviceType { get; }

    public DeviceTypeProvider(DeviceType deviceType)
    {
      DeviceType = deviceType;
    }
  }
}
