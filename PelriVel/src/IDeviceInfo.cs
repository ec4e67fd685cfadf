/*
 * Read-only view of device state: storage, identity, modes, last platform request, activation,
 * errors, packages, licenses, volume, display and engine settings.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using PelriVel.Platform;
using PelriVel.Wifi;

namespace PelriVel
{
    public interface IDeviceInfo
    {
        /// <summary>
        /// Sizes are ints in kilobytes, so the largest value, 2147483647, stands for about 2 TB.
        /// </summary>
        int FreeSpaceKb { get; }
        int TotalSpaceKb { get; }
        int MediaCount { get; }
        string DeviceId { get; }
        string MacAddress { get; }
        string SerialNumber { get; }
        WifiMode WifiMode { get; }
        DeviceMode DeviceMode { get; }
        PlatformRequestInfo LastPlatformRequest { get; }
        DeviceActivationInfo ActivationInfo { get; }
        IReadOnlyList<RayError> RayErrors { get; }
        IReadOnlyList<CoreHardwareErrorCode> HardwareErrors { get; }
        IReadOnlyList<IPackageInfo> Packages { get; }
        DeviceLicense DemoLicense { get; }
        DeviceLicense SyncLicense { get; }
        DeviceLicense SubscriptionLicense { get; }
        int Volume { get; }
        int Brightness { get; }
        /// <summary>
        /// Brightness levels are plain ints here, whereas IColorSettingsManager exposes them as
        /// CoreBrightnessValue items.
        /// </summary>
        IReadOnlyList<int> BrightnessLevels { get; }
        DeviceModel DeviceModel { get; }
        ColorSettings CustomColorSettings { get; }
        IReadOnlyList<int> AvailableEngineSpeedList { get; }
        /// <summary>
        /// EngineSpeed is a plain int here, whereas IEngineSpeedController.TargetEngineSpeed is
        /// int?.
        /// </summary>
        int EngineSpeed { get; }
    }
}
