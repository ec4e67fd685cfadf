/*
 * Holds an immutable snapshot of a device's storage figures, identity, licenses, errors, installed
 * packages, Wi-Fi and device modes, and display and engine settings, exposed through IDeviceInfo.
 * Every value arrives through the single constructor and is only readable afterwards. The package,
 * hardware error, ray error and brightness level sequences are copied into new lists, so later
 * changes to the caller's collections do not show through, and a null sequence becomes an empty
 * list.
 */
using Equals;
using PelriVel.Platform;
using PelriVel.Wifi;
using System.Collections.Generic;
using System.Linq;

namespace PelriVel
{
  [Equatable]
  public partial class DeviceInfo : IDeviceInfo
  {
    public int MediaCount { get; }
    /// <summary>
    /// Both space figures are stored in kilobytes exactly as passed; nothing checks that free space
    /// stays within total space.
    /// </summary>
    public int FreeSpaceKb { get; }
    public int TotalSpaceKb { get; }
    public string DeviceId { get; }
    public string MacAddress { get; }
    public string SerialNumber { get; }

    public PlatformRequestInfo LastPlatformRequest { get; }
    public DeviceActivationInfo ActivationInfo { get; }

    public IReadOnlyList<RayError> RayErrors { get; }
    public IReadOnlyList<CoreHardwareErrorCode> HardwareErrors { get; }
    public IReadOnlyList<IPackageInfo> Packages { get; }

    public DeviceLicense DemoLicense { get; }
    public DeviceLicense SyncLicense { get; }
    public DeviceLicense SubscriptionLicense { get; }

    public WifiMode WifiMode { get; }
    public DeviceMode DeviceMode { get; }
    public int Volume { get; }
    public int Brightness { get; }
    public IReadOnlyList<int> BrightnessLevels { get; }
    public DeviceModel DeviceModel { get; }
    public ColorSettings CustomColorSettings { get; }
    public IReadOnlyList<int> AvailableEngineSpeedList { get; }
    public int EngineSpeed { get; }

    public DeviceInfo(int mediaCount, int freeSpaceKb, int totalSpaceKb, string macAddress,
      PlatformRequestInfo lastPlatformRequest, DeviceActivationInfo activationInfo,
      IEnumerable<IPackageInfo> packages, IEnumerable<CoreHardwareErrorCode> hardwareErrors,
      IEnumerable<RayError> rayErrors, string serialNumber, string deviceId,
      DeviceLicense demoLicense, DeviceLicense syncLicense, DeviceLicense subscriptionLicense,
      WifiMode wifiMode, DeviceMode deviceMode,
      int volume, int brightness, IEnumerable<int> brightnessLevels, DeviceModel deviceModel,
      ColorSettings customColorSettings, IReadOnlyList<int> availableEngineSpeedList, int engineSpeed)
    {
        TotalSpaceKb = totalSpaceKb;
        MediaCount = mediaCount;
        FreeSpaceKb = freeSpaceKb;
        MacAddress = macAddress;
        LastPlatformRequest = lastPlatformRequest;
        ActivationInfo = activationInfo;
        // ToList enumerates the input once into a new list, and the null fallback keeps Packages
        // from ever being null.
        Packages = packages?.ToList() ?? new List<IPackageInfo>();
        HardwareErrors = hardwareErrors?.ToList() ?? new List<CoreHardwareErrorCode>();
        RayErrors = rayErrors?.ToList() ?? new List<RayError>();
        SerialNumber = serialNumber;
        DeviceId = deviceId;
        DemoLicense = demoLicense;
        SyncLicense = syncLicense;
        SubscriptionLicense = subscriptionLicense;
        WifiMode = wifiMode;
        DeviceMode = deviceMode;
        Volume = volume;
        Brightness = brightness;
        BrightnessLevels = brightnessLevels?.ToList() ?? new List<int>();
        DeviceModel = deviceModel;
        CustomColorSettings = customColorSettings;
        // Unlike the lists above, this one is kept by reference with no null fallback, so
        // AvailableEngineSpeedList can be null and reflects later changes to the caller's list.
        AvailableEngineSpeedList = availableEngineSpeedList;
        EngineSpeed = engineSpeed;
    }
  }
}
