/*
 * Turns device state into tables of labelled fields, each tagged Info, Success or Warning, for
 * display. GetDeviceInfoModel takes one snapshot from the device info provider and builds
 * activation, permissions, hardware and software tables from it. It awaits the core service for
 * temperature, emergency-stop state and, on Solo devices, engine speed. GetMasterBoxInfo reuses
 * the permissions table as a flat dictionary. GetChildDeviceInfoTable builds a separate row list
 * from a child device status, using the message manager for error texts and tooltips. Times are
 * shown after the time zone manager converts them from UTC.
 */
using PelriVel;
using PelriVel.Box;
using PelriVel.Platform;
using PelriVel.Webpage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SettingsWebServer
{
    public class InfoTableProvider : IInfoTableProvider
    {
        private readonly IDeviceInfoProvider _deviceInfoProvider;
        private readonly IDeviceTypeProvider _deviceTypeProvider;
        private readonly IDeviceModeManager _deviceModeManager;
        private readonly PelriVel.Box.ITimeZoneManager _timeZoneManager;
        private readonly IMessageManager _messageManager;
        private readonly ICoreService _coreService;
        private readonly WebpageConfig _config;

        public IDeviceInfoProvider DeviceInfoProvider => _deviceInfoProvider;
        public IDeviceTypeProvider DeviceTypeProvider => _deviceTypeProvider;
        public IDeviceModeManager DeviceModeManager => _deviceModeManager;
        public PelriVel.Box.ITimeZoneManager TimeZoneManager => _timeZoneManager;
        public IMessageManager MessageManager => _messageManager;
        public ICoreService CoreService => _coreService;
        public WebpageConfig Config => _config;

        public InfoTableProvider(IDeviceInfoProvider deviceInfoProvider,
            IDeviceTypeProvider deviceTypeProvider,
            IDeviceModeManager deviceModeManager,
            IMessageManager messageManager,
            ICoreService coreService, PelriVel.Box.ITimeZoneManager timeZoneManager,
            WebpageConfig config)
        {
            _deviceInfoProvider = deviceInfoProvider;
            _deviceTypeProvider = deviceTypeProvider;
            _deviceModeManager = deviceModeManager;
            _timeZoneManager = timeZoneManager;
            _messageManager = messageManager;
            _coreService = coreService;
            _config = config;
        }

        /// <summary>
        /// Falls back to a fixed label when the provider has no serial number, so the result is
        /// never null.
        /// </summary>
        public string GetSerialNumber() => DeviceInfoProvider.SerialNumber ?? "Not registered";

        /// <summary>
        /// The returned model lists the tables as activation, permissions, hardware, software,
        /// which is not the order they are built in. Activation always has two fields, permissions
        /// three and hardware at least five. So the non-empty filter can only drop the software
        /// table, when no packages are reported.
        /// </summary>
        public async Task<DeviceInfoModel> GetDeviceInfoModel()
        {
            var info = DeviceInfoProvider.GetDeviceInfo();
            var activationTable = GetActivationTable(info.ActivationInfo);
            var licenseTable = GetLicenseTable(info);
            var softwareTable = GetSoftwareTable(info);
            var hardwareTable = await GetHardwareTable(info).ConfigureAwait(false);
            var tables = new[] { activationTable, licenseTable, hardwareTable, softwareTable };
            var nonEmptyTables = tables.Where(t => t.Fields.Count > 0);
            return new DeviceInfoModel(nonEmptyTables);
        }

        private DeviceInfoTable GetActivationTable(DeviceActivationInfo activation)
        {
            // Only the Ok status counts as activated; every other status gives a Warning row
            // reading "not activated". The email row shows an empty string when no email is set.
            var isActivated = DeviceInfoProvider.GetActivationStatus() == DeviceActivationStatus.Ok;
            var label = isActivated ? "Ok" : "not activated";
            var type = isActivated ? InfoPageFieldType.Success : InfoPageFieldType.Warning;
            return new DeviceInfoTable("Activation", new[]
            {
                DeviceInfoField.CreateField("Status", label, type),
                DeviceInfoField.CreateInfoField("Email", activation.Email ?? "")
            });
        }

        /// <summary>
        /// Combines the device mode with the Demo, Sync and Subscription rows of the permissions
        /// table. Those headers differ from "Device mode", so Dictionary.Add, which throws on a
        /// duplicate key, succeeds here. A license row headed "Device mode" would make it throw.
        /// </summary>
        public IReadOnlyDictionary<string, string> GetMasterBoxInfo()
        {
            var licenseTable = GetLicenseTable(DeviceInfoProvider.GetDeviceInfo());
            var mode = DeviceModeManager.DeviceMode;
            var info = new Dictionary<string, string>
            {
                { "Device mode", mode.ToString() }
            };
            foreach (var field in licenseTable.Fields)
            {
                info.Add(field.Header, field.Message);
            }
            return info;
        }

        private DeviceInfoTable GetLicenseTable(IDeviceInfo info)
        {
            var licenses = GetLicenses(info.DemoLicense, info.SyncLicense, info.SubscriptionLicense);
            return new DeviceInfoTable("Permissions", licenses);
        }

        private DeviceInfoTable GetSoftwareTable(IDeviceInfo info)
        {
            // Each package becomes one row keyed by its name after FormatPackageName. With no
            // packages the list is empty, and GetDeviceInfoModel drops the table.
            var softwareFields = info.Packages.Select(p => DeviceInfoField.CreateInfoField(FormatPackageName(p.Name), p.Version)).ToList();
            return new DeviceInfoTable("Software information", softwareFields);
        }

        private async Task<DeviceInfoTable> GetHardwareTable(IDeviceInfo info)
        {
            // Kilobytes are divided by 1024 to give megabytes. IsEnoughFreeSpace applies the same
            // division to the configured threshold before comparing.
            var freeSpaceMb = info.FreeSpaceKb / 1024;
            var temperature = await CoreService.GetTemperature().ConfigureAwait(false);
            var alarmStatus = await CoreService.GetEmergencyStopStatus().ConfigureAwait(false);
            var freeSpaceFieldType = IsEnoughFreeSpace(freeSpaceMb) ? InfoPageFieldType.Info : InfoPageFieldType.Warning;

            var hardwareFields = new List<DeviceInfoField>
            {
                DeviceInfoField.CreateInfoField("Device model", info.DeviceModel.GetEnumMemberValue()),
                DeviceInfoField.CreateInfoField("Mac address", info.MacAddress ?? ""),
                DeviceInfoField.CreateField("Available space", $"{freeSpaceMb} Mb", freeSpaceFieldType),
                DeviceInfoField.CreateInfoField("Last platform request", GetPlatformRequestText(info.LastPlatformRequest)),
                DeviceInfoField.CreateInfoField("Temperature", $"{temperature} °C")
            };

            // Engine speed and hardware status rows are added only on Solo devices. Other device
            // types get the five base rows plus any emergency-stop row.
            if (DeviceTypeProvider.DeviceType == DeviceType.Solo)
            {
                var engineSpeed = await CoreService.GetEngineSpeed().ConfigureAwait(false);
                hardwareFields.Add(DeviceInfoField.CreateInfoField("Engine speed", $"{engineSpeed:F1} RPM"));

                var hardwareStatusFields = Utils.GetHardwareStatus(info.HardwareErrors, info.RayErrors);
                hardwareFields.AddRange(hardwareStatusFields);
            }

            // The emergency-stop row is a Warning appended last. Its wording addresses one device
            // on Solo and several devices otherwise.
            if (alarmStatus)
            {
                var key = "Emergency stop";
                var message = DeviceTypeProvider.DeviceType == DeviceType.Solo
                    ? "Check the Device to find out reasons. After eliminating the reasons, reboot the Device."
                    : "Check Devices to find out reasons. After eliminating the reasons, reboot Devices.";
                hardwareFields.Add(DeviceInfoField.CreateField(key, message, InfoPageFieldType.Warning));
            }

            return new DeviceInfoTable("Hardware information", hardwareFields);
        }

        private IReadOnlyList<DeviceInfoField> GetLicenses(DeviceLicense demoLicense, DeviceLicense syncLicense, DeviceLicense subscriptionLicense)
        {
            return new[]
            {
                CreateLicenseField("Demo", demoLicense),
                CreateLicenseField("Sync", syncLicense),
                CreateLicenseField("Subscription", subscriptionLicense)
            };
        }

        /// <summary>
        /// Shows "-" unless the request exists and has both a network name and a time. A blank or
        /// whitespace name gives only the local time. Otherwise the name comes first, followed by a
        /// comma and the local time text.
        /// </summary>
        private string GetPlatformRequestText(PlatformRequestInfo request)
        {
            if (request is null)
            {
                return "-";
            }

            if (request.NetworkSsid is { } ssid && request.Time.HasValue)
            {
                var requestTime = TimeZoneManager.UtcDateTimeToLocal(request.Time.Value.UtcDateTime);

                if (string.IsNullOrWhiteSpace(ssid))
                {
                    return requestTime.ToString();
                }
                else
                {
                    return $"{ssid}, {requestTime}";
                }
            }

            return "-";
        }

        /// <summary>
        /// A null status yields an empty list. Otherwise ten rows are always produced in fixed
        /// order, plus a temperature row when one is known. When IsStatorOk is false, the Power,
        /// Motor, Computer and Sync rows show "-" and the device mode row is not flagged.
        /// </summary>
        public IReadOnlyList<WallDeviceInfoField> GetChildDeviceInfoTable(WallChildDeviceStatus deviceStatus)
        {
            if (deviceStatus is null)
            {
                return new List<WallDeviceInfoField>();
            }

            // Each EragonErrors and PicErrors entry becomes its localized message followed by its
            // numeric code. The texts are joined with HTML line breaks, or replaced by "-" when
            // there are none.
            var hardwareErrors = deviceStatus.EragonErrors.Select(e => $"{MessageManager.GetMessage("CoreHardwareErrorCode", e)} (code {(int)e})");
            var picErrors = deviceStatus.PicErrors.Select(e => $"{MessageManager.GetMessage("CorePicStatusCode", e)} (code {(int)e})");
            var errors = hardwareErrors.Concat(picErrors).ToList();
            var errorMessage = errors.Count > 0
                ? string.Join("<br/>", errors)
                : "-";

            var isHardwareOk = !deviceStatus.HasHardwareErrors();
            var isDeviceModeOk = IsDeviceModeOk(deviceStatus);
            var isStatorOk = deviceStatus.IsStatorOk;
            var isEngineOk = !deviceStatus.HasEngineSpeedError();
            var isSyncOk = !deviceStatus.HasSyncError();

            var hardwareErrorFieldType = GetUsualFieldType(isHardwareOk);
            var deviceModeErrorFieldType = GetUsualFieldType(isDeviceModeOk);
            var statorErrorFieldType = GetUsualFieldType(isStatorOk);
            var engineErrorFieldType = GetUsualFieldType(isEngineOk);
            var syncErrorFieldType = GetUsualFieldType(isSyncOk);

            // Tooltips come from GetTooltip, so rows given only an errorKey have an empty tooltip
            // while their check passes. The three license rows have no tooltip. Demo is always
            // Info, while Permission sync and Subscription turn Warning through the status's own
            // error checks, not through their Ok flags.
            var fields = new List<WallDeviceInfoField>
            {
                CreateWallField("RS-485", ChildDeviceStatorText(isStatorOk), GetTooltip(isStatorOk, ControlsPageDeviceFields.Rs485On, errorKey: ControlsPageDeviceFields.Rs485Off), statorErrorFieldType),
                CreateWallInfoField("Power", ChildDeviceStatusText(deviceStatus.IsPowerOk, isStatorOk), GetTooltip(deviceStatus.IsPowerOk, ControlsPageDeviceFields.PowerOn, ControlsPageDeviceFields.PowerOff)),
                CreateWallField("Motor", EngineStatusWrapper(deviceStatus), GetTooltip(isEngineOk, ControlsPageDeviceFields.MotorOn, ControlsPageDeviceFields.MotorOff), engineErrorFieldType),
                CreateWallInfoField("Computer", ChildDeviceStatusText(deviceStatus.IsComputerOk, isStatorOk), GetTooltip(deviceStatus.IsComputerOk, ControlsPageDeviceFields.ComputerOn, ControlsPageDeviceFields.ComputerOff)),
                CreateWallField("Device mode", DeviceModeText(deviceStatus.DeviceMode), GetTooltip(isDeviceModeOk, errorKey: ControlsPageDeviceFields.DeviceModeError), deviceModeErrorFieldType),
                CreateWallInfoField("Demo", GetLicenseText(deviceStatus.IsDemoLicenseOk), ""),
                CreateWallField("Permission sync", GetLicenseText(deviceStatus.IsSyncLicenseOk), "", GetUsualFieldType(!deviceStatus.HasSyncLicenseError())),
                CreateWallField("Subscription", GetLicenseText(deviceStatus.IsSubscriptionLicenseOk), "", GetUsualFieldType(!deviceStatus.HasSubscriptionLicenseError())),
                CreateWallField("Sync", ChildDeviceStatusText(deviceStatus.IsSyncOk, isStatorOk), GetTooltip(isSyncOk, errorKey: ControlsPageDeviceFields.Sync), syncErrorFieldType),
                CreateWallField("Hardware errors", errorMessage, GetTooltip(isHardwareOk, errorKey: ControlsPageDeviceFields.HardwareError), hardwareErrorFieldType)
            };

            if (deviceStatus.Temperature.HasValue)
            {
                fields.Add(CreateWallInfoField("Temperature", deviceStatus.Temperature.ToString(), "Device temperature"));
            }

            return fields;
        }

        /// <summary>
        /// Compares the child's mode with this device's current mode. It reports a match whenever
        /// IsStatorOk is false, so such a child never gets a device mode warning.
        /// </summary>
        private bool IsDeviceModeOk(WallChildDeviceStatus deviceStatus)
        {
            if (!deviceStatus.IsStatorOk)
            {
                return true;
            }
            return deviceStatus.DeviceMode == DeviceModeManager.DeviceMode;
        }

        private static WallDeviceInfoField CreateWallField(string header, string message, string tooltip, InfoPageFieldType type)
        {
            return new WallDeviceInfoField(header, message, tooltip, type);
        }

        private static WallDeviceInfoField CreateWallInfoField(string header, string message, string tooltip)
        {
            return new WallDeviceInfoField(header, message, tooltip, InfoPageFieldType.Info);
        }

        /// <summary>
        /// Null gives "-", Crm and Player get display names, and any other mode falls back to its
        /// enum name.
        /// </summary>
        private string DeviceModeText(DeviceMode? mode)
        {
            if (mode == null)
            {
                return "-";
            }
            if (mode == DeviceMode.Crm)
            {
                return "Cloud CMS";
            }
            if (mode == DeviceMode.Player)
            {
                return "Player";
            }
            return mode.ToString();
        }

        /// <summary>
        /// Strips a leading "welneren-" in any letter case, so "Welneren-core" becomes "core".
        /// Other names are returned unchanged.
        /// </summary>
        private static string FormatPackageName(string name)
        {
            if (name.StartsWith("welneren-", StringComparison.OrdinalIgnoreCase))
            {
                return name.Substring("welneren-".Length);
            }
            return name;
        }

        private string ChildDeviceStatorText(bool status) => status ? "On" : "Off";
        /// <summary>
        /// Both false and null show "-"; only true shows "Ok".
        /// </summary>
        private string GetLicenseText(bool? isLicenseOk) => isLicenseOk == true ? "Ok" : "-";

        private string ChildDeviceStatusText(bool status, bool isStatorOk)
        {
            if (!isStatorOk)
            {
                return "-";
            }
            return status ? "On" : "Off";
        }

        /// <summary>
        /// The checks run in order. IsStatorOk false gives "-", a failed engine gives "Off" and an
        /// unknown speed gives "On". Otherwise the speed is shown, so 1500 gives "1500 RPM".
        /// </summary>
        private string EngineStatusWrapper(WallChildDeviceStatus status) {
            if (!status.IsStatorOk)
            {
                return "-";
            }
            else if (!status.IsEngineOk)
            {
                return "Off";
            }
            else if (!status.EngineSpeed.HasValue)
            {
                return "On";
            }
            else
            {
                return $"{status.EngineSpeed} RPM";
            }
        }

        /// <summary>
        /// Space counts as enough only when it is strictly above the threshold. With 102400 KB
        /// configured the limit is 100 MB, so 100 MB free is a Warning and 101 MB is Info.
        /// </summary>
        private bool IsEnoughFreeSpace(int freeSpaceMb)
        {
            var lowSpaceMb = _config.DeviceInfoLowFreeSpaceKb / 1024;
            return freeSpaceMb > lowSpaceMb;
        }

        /// <summary>
        /// Picks okKey when the field is fine and errorKey otherwise, and returns an empty string
        /// when the chosen key was not supplied. The text comes from the message manager's
        /// ControlsPageDeviceFields group.
        /// </summary>
        private string GetTooltip(bool isFieldOk, ControlsPageDeviceFields? okKey = null, ControlsPageDeviceFields? errorKey = null)
        {
            var key = isFieldOk ? okKey : errorKey;
            return key != null
                ? MessageManager.GetMessage("ControlsPageDeviceFields", key.Value)
                : "";
        }

        private InfoPageFieldType GetUsualFieldType(bool isFieldOk) => isFieldOk ? InfoPageFieldType.Info : InfoPageFieldType.Warning;

        /// <summary>
        /// A missing or expired license reads "expired" and an endless one "+". Otherwise the
        /// expiry is converted from UTC to local time. The expired check runs first, so it wins
        /// over IsEndless.
        /// </summary>
        private string GetLicenseExpirationText(DeviceLicense license)
        {
            if (license is null || license.IsExpired)
            {
                return "expired";
            }

            if (license.IsEndless)
            {
                return "+";
            }

            return TimeZoneManager.UtcDateTimeToLocal(license.ExpirationTime.UtcDateTime).ToString();
        }

        private DeviceInfoField CreateLicenseField(string name, DeviceLicense license) => new DeviceInfoField(name, GetLicenseExpirationText(license), GetLicenseFieldType(license));

        /// <summary>
        /// Agrees with GetLicenseExpirationText: null or expired licenses are Warnings, and every
        /// other license, endless ones included, is Info.
        /// </summary>
        internal static InfoPageFieldType GetLicenseFieldType(DeviceLicense license) => license != null && !license.IsExpired ? InfoPageFieldType.Info : InfoPageFieldType.Warning;
    }
}
