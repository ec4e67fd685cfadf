/*
 * Exposes FirmwareSettings together with the inherited DeviceModel.
 */
using PelriVel.Services;

namespace PelriVel
{
    public interface IFirmwareSettingsManager : IDeviceModelProvider, IInitializable
    {
        FirmwareSettings FirmwareSettings { get; }
    }
}
