/*
 * Mutable, serializable mirror of IDeviceInfo. FromDeviceInfo copies an IDeviceInfo's values into
 * settable properties, turning packages into name/version tuples and licenses into their numeric
 * codes, and ToDeviceInfo rebuilds a DeviceInfo by reversing those two conversions. The mode and
 * model enums are written by member name through StringEnumConverter. All lists other than
 * Packages are assigned by reference in FromDeviceInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelriVel.Platform;
using PelriVel.Wifi;

using JetBrains.Annotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel.SingleApp
{
    public class DeviceInfoInner
    {
        public int FreeSpaceKb { get; set; }

        public int TotalSpaceKb { get; set; }

        public int MediaCount { get; set; }

        public string MacAddress { get; set; }

        public string DeviceId { get; set; }

        public string SerialNumber { get; set; }

        public PlatformRequestInfo LastPlatformRequest { get; set; }

        public DeviceActivationInfo ActivationInfo { get; set; }

        /// <summary>
        /// Plain tuples instead of IPackageInfo; FromDeviceInfo fills them from each package's Name
        /// and Version and ToDeviceInfo turns each back into a DefaultPackageInfo.
        /// </summary>
        public IReadOnlyList<(string name, string version)> Packages { get; set; }

        public IReadOnlyList<CoreHardwareErrorCode> HardwareErrors { get; set; }

        public IReadOnlyList<RayError> RayErrors { get; set; }

        /// <summary>
        /// Each license is kept only as its long Code; ToDeviceInfo wraps the number back into a
        /// new DeviceLicense.
        /// </summary>
        public long DemoLicense { get; set; }
        public long SyncLicense { get; set; }

        public long SubscriptionLicense { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public WifiMode WifiMode { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceMode DeviceMode { get; set; }

        public int Volume { get; set; }

        public int Brightness { get; set; }

        public IReadOnlyList<int> BrightnessLevels { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceModel DeviceModel { get; set; }

        public ColorSettings CustomColorSettings { get; set; }

        public IReadOnlyList<int> AvailableEngineSpeedList { get; set; }

        public int EngineSpeed { get; set; }

        /// <summary>
        /// Throws ArgumentNullException for a null info; info.Packages goes through Select, which
        /// throws on a null source.
        /// </summary>
        public static DeviceInfoInner FromDeviceInfo([NotNull] IDeviceInfo info)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            return new DeviceInfoInner
            {
                FreeSpaceKb = info.FreeSpaceKb,
                TotalSpaceKb = info.TotalSpaceKb,
                MacAddress = info.MacAddress,
                LastPlatformRequest = info.LastPlatformRequest,
                ActivationInfo = info.ActivationInfo,
                Packages = info.Packages.Select(p => (p.Name, p.Version)).ToList(),
                HardwareErrors = info.HardwareErrors,
                RayErrors = info.RayErrors,
                SerialNumber = info.SerialNumber,
                DeviceId = info.DeviceId,
                DeviceMode = info.DeviceMode,
                MediaCount = info.MediaCount,
                WifiMode = info.WifiMode,
                DemoLicense = info.DemoLicense.Code,
                SyncLicense = info.SyncLicense.Code,
                SubscriptionLicense = info.SubscriptionLicense.Code,
                Volume = info.Volume,
                Brightness = info.Brightness,
                BrightnessLevels = info.BrightnessLevels,
                DeviceModel = info.DeviceModel,
                CustomColorSettings = info.CustomColorSettings,
                AvailableEngineSpeedList = info.AvailableEngineSpeedList,
                EngineSpeed = info.EngineSpeed
            };
        }

        /// <summary>
        /// An instance whose Packages was never set throws here, because Select is called on the
        /// null list. DeviceInfo's constructor takes MediaCount before the space values, so the
        /// argument order does not follow the property order and must match that constructor when
        /// fields are added.
        /// </summary>
        public IDeviceInfo ToDeviceInfo()
        {
            return new DeviceInfo(MediaCount,
                                  FreeSpaceKb,
                                  TotalSpaceKb,
                                  MacAddress,
                                  LastPlatformRequest,
                                  ActivationInfo,
                                  Packages.Select(p => new DefaultPackageInfo(p.name, p.version)).ToList(),
                                  HardwareErrors,
                                  RayErrors,
                                  SerialNumber,
                                  DeviceId,
                                  new DeviceLicense(DemoLicense),
                                  new DeviceLicense(SyncLicense),
                                  new DeviceLicense(SubscriptionLicense),
                                  WifiMode,
                                  DeviceMode,
                                  Volume,
                                  Brightness,
                                  BrightnessLevels,
                                  DeviceModel,
                                  CustomColorSettings,
                                  AvailableEngineSpeedList,
                                  EngineSpeed);
        }
    }
}
