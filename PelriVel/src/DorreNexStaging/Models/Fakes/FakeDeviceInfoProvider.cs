/*
 * Answers device, serial number, activation and Wi-Fi queries with constants: activation is always
 * Ok, and Initialize and UpdateActivationInfo complete at once without doing any work.
 */
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Platform;
using PelriVel.Services;
using PelriVel.Wifi;

namespace DorreNexStaging.Models.Fakes
{
  public class FakeDeviceInfoProvider : IDeviceInfoProvider, IInitializable, ISerialNumberProvider, IActivationStatusProvider
  {
    /// <summary>
    /// One instance built at construction is returned on every call, with no media, packages or
    /// errors, free space equal to total space, and volume and brightness at 100.
    /// </summary>
    private readonly DeviceInfo _fakeDeviceInfo = new DeviceInfo(0, 1000000, 1000000, "", new PlatformRequestInfo("", null), new DeviceActivationInfo(DeviceActivationStatus.Ok, ""), new IPackageInfo[0], new CoreHardwareErrorCode[0], new RayError[0], "", "", new DeviceLicense(-1), new DeviceLicense(-1), new DeviceLicense(-1), WifiMode.Station, DeviceMode.Player, 100, 100, new int[0], DeviceModel.MS, new ColorSettings(255, 255, 255), new int[0], 670);

    public DeviceActivationStatus GetActivationStatus()
    {
      return DeviceActivationStatus.Ok;
    }

    public IDeviceInfo GetDeviceInfo()
    {
      return _fakeDeviceInfo;
    }

    public Task Initialize()
    {
      return Task.CompletedTask;
    }

    public Task UpdateActivationInfo()
    {
      return Task.CompletedTask;
    }

    public string SerialNumber => "";

    public string DeviceId => "";

    public string CrmPackageVersion => "";

    public bool HiddenNetworksAvailable => true;

  }
}
