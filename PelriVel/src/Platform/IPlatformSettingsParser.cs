/*
 * Converts platform device settings into DeviceSettings.
 */
namespace PelriVel.Platform
{
    public interface IPlatformSettingsParser
    {
        DeviceSettings Parse(PlatformDeviceSettings settings);
    }
}
