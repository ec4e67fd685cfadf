/*
 * Polls the core service for wall status and emergency-stop state, caches both, and applies power
 * and engine commands to the wall or its child devices. Each poll merges the new status into the
 * cached one, refreshes per-device power and engine flags from the child statuses, and raises
 * WallStatusUpdatedEvent. It also logs an alarm record when the set of emergency-stopped devices
 * changes. Commands first map the requested serial numbers through ProcessDeviceList, then send
 * the command to the core and record the resulting state.
 */
namespace Box
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Threading.Tasks;
    using PelriVel;
    using PelriVel.Box;
    using PelriVel.PowerManagement;
    using PelriVel.Services;

    public class WallManager : Service, IWallManager, IDevicePowerManager, IInitializable
    {
        public ICoreService CoreService { get; }

        public ILogManager LogManager { get; }

        public DeviceType DeviceType { get; }

        public WallConfiguration WallConfig { get; private set; }

        public WallStatus CachedWallStatus { get; private set; }

        public bool CachedEmergencyStopActivated { get; private set; }

        public PowerAction LastPowerAction { get; private set; }

        public event EventHandler<WallStatus> WallStatusUpdatedEvent;

        /// <summary>
        /// Holds per-device power flags, set from child statuses on each poll and from successful
        /// power commands.
        /// </summary>
        private readonly WallState<bool> _devicePowerState;
        private readonly WallState<bool> _deviceEngineState;

        /// <summary>
        /// Holds the serial numbers named in the last alarm log; a new log is written only when the
        /// current set differs from this one.
        /// </summary>
        private System.Collections.Immutable.ImmutableHashSet<string> _lastSentEmergencyStoppedDevices = System.Collections.Immutable.ImmutableHashSet<string>.Empty;

        public WallManager(
            ICoreService coreService,
            ILogManager logManager,
            WallManagerConfig config)
            : base(nameof(WallManager), config.UpdateInterval)
        {
            this.CoreService = coreService;
            this.LogManager = logManager;
            this.DeviceType = config.DeviceType;
            _devicePowerState = new WallState<bool>(false);
            _deviceEngineState = new WallState<bool>(false);
        }

        /// <summary>
        /// Fills the caches and WallConfig with one status fetch at initialization.
        /// </summary>
        protected override Task OnInitialize() => this.GetWallStatus();

        private void UpdateChildDeviceStatuses()
        {
            if (CachedWallStatus == null)
            {
                return;
            }

            foreach (WallChildDeviceStatus s in CachedWallStatus.DeviceStatuses)
            {
                // Each child is recorded under its own serial number, overwriting any flag set
                // earlier by a command.
                string[] devices = new[] { s.SerialNumber };
                _devicePowerState.SetDeviceState(s.IsPowerOk, devices);
                _deviceEngineState.SetDeviceState(s.IsEngineOk, devices);
            }
        }

        protected override async Task RunMethod()
        {
            this.CachedEmergencyStopActivated = await this.CoreService.GetEmergencyStopStatus().ConfigureAwait(false);
            await this.GetWallStatus().ConfigureAwait(false);
        }

        public async Task<WallStatus> GetWallStatus()
        {
            // A null status leaves every cache untouched and raises no event.
            WallStatus newStatus = await this.CoreService.GetWallStatus().ConfigureAwait(false);
            if (newStatus != null)
            {
                this.UpdateWallStatus(newStatus);
                this.WallConfig = newStatus.WallConfig;

                this.UpdateChildDeviceStatuses();

                this.WallStatusUpdatedEvent?.Invoke(this, CachedWallStatus);
            }

            return newStatus;
        }

        public void UpdateWallStatus(WallStatus newStatus)
        {
            // The first status is stored as is and never triggers an alarm log; later statuses are
            // merged through Update and then checked.
            if (this.CachedWallStatus == null)
            {
                this.CachedWallStatus = newStatus;
            }
            else
            {
                this.CachedWallStatus = CachedWallStatus.Update(newStatus);
                this.SendEmergencyStopLogIfNeeded(this.CachedWallStatus);
            }
        }

        private void SendEmergencyStopLogIfNeeded(WallStatus wallStatus)
        {
            // Collects devices whose PIC errors include AlarmError: for example, children A and C
            // in alarm give {A, C}.
            System.Collections.Immutable.ImmutableHashSet<string> currentEmergencyStoppedDevices = wallStatus.DeviceStatuses.Where((s) => s.PicErrors.Contains(CorePicStatusCode.AlarmError)).Select((s) => s.SerialNumber).OrderBy(s => s).ToImmutableHashSet();

            if (currentEmergencyStoppedDevices.SetEquals(this._lastSentEmergencyStoppedDevices))
            {
                return;
            }

            // The set is stored even when empty, so a device that clears and later alarms again is
            // logged anew; an unchanged set logs nothing.
            this._lastSentEmergencyStoppedDevices = currentEmergencyStoppedDevices;

            if (currentEmergencyStoppedDevices.Count == 0)
            {
                return;
            }

            PelriVel.Platform.EmergencyStopLog.Device[] emergencyStoppedDeviceLog = currentEmergencyStoppedDevices.Select(s => new PelriVel.Platform.EmergencyStopLog.Device(s)).ToArray();
            PelriVel.Platform.EmergencyStopLog emergencyStopLog = new PelriVel.Platform.EmergencyStopLog(emergencyStoppedDeviceLog);

            string logData = Utilities.SerializeJson(emergencyStopLog);
            this.LogManager.Add(Utilities.GetCoreLogMessage(CoreCmdCode.ErrorAlarmStop, logData));
        }

        public async Task<CoreCmdResult> SetWallConfiguration(WallConfiguration newWallConfig)
        {
            // An equal configuration skips the core call and reports Ok.
            if (object.Equals(this.WallConfig, newWallConfig))
            {
                return CoreCmdResult.Ok;
            }

            CoreCmdResult result = await this.CoreService.SetWallConfiguration(newWallConfig).ConfigureAwait(false);
            // The cached configuration changes only after the core accepts it.
            if (result == CoreCmdResult.Ok)
            {
                this.WallConfig = newWallConfig;
            }

            return result;
        }

        /// <summary>
        /// Returns null to reject a request in which a non-Box device was given serial numbers. A
        /// Solo device otherwise gets two null lists. A null, empty or broadcast request sends the
        /// configured serial numbers to the core, or null when no config is cached, and saves state
        /// under the broadcast list. Any other list is used for both; for example, Box with [A, B]
        /// gives core [A, B] and save [A, B].
        /// </summary>
        public DeviceSerialNumberList ProcessDeviceList(IEnumerable<string> deviceSerialNumbers)
        {
            if (IsSoloWithSerialNumbers(deviceSerialNumbers))
            {
                return null;
            }

            if (this.DeviceType == DeviceType.Solo)
            {
                return new DeviceSerialNumberList(null, null);
            }

            if (deviceSerialNumbers == null
                || !deviceSerialNumbers.Any()
                || Constants.BroadcastDeviceList.SequenceEqual(deviceSerialNumbers))
            {
                return new DeviceSerialNumberList(this.WallConfig?.DeviceSerialNumbers, Constants.BroadcastDeviceList);
            }

            return new DeviceSerialNumberList(deviceSerialNumbers, deviceSerialNumbers);
        }

        public async Task SetDevicePower(bool isPowerOn, IEnumerable<string> deviceSerialNumbers = null)
        {
            DeviceSerialNumberList deviceList = this.ProcessDeviceList(deviceSerialNumbers);
            if (deviceList is null)
            {
                throw new ArgumentException("Device list is invalid");
            }

            Logger.Info("Apply power schedule action: set device power " + (isPowerOn ? "on" : "off"));

            CoreCmdResult cmdResult = await this.CoreService.SetDevicePower(isPowerOn, deviceList.CoreDeviceList).ConfigureAwait(false);
            // Power state and LastPowerAction change only on success; on failure,
            // HandleCoreCmdResult then throws CoreException.
            if (cmdResult == CoreCmdResult.Ok)
            {
                _devicePowerState.SetDeviceState(isPowerOn, deviceList.SaveDeviceList);
                LastPowerAction = new PowerAction(isPowerOn, Utilities.UtcTime);
            }

            this.HandleCoreCmdResult(cmdResult);
        }

        private void HandleCoreCmdResult(CoreCmdResult result)
        {
            if (result != CoreCmdResult.Ok)
            {
                throw new CoreException($"Core command result: {result}");
            }
        }

        private bool IsSoloWithSerialNumbers(IEnumerable<string> deviceSerialNumbers)
        {
            // Every device type other than Box is checked here, not only Solo.
            if (this.DeviceType == DeviceType.Box)
            {
                return false;
            }

            bool isWithSerialNumbers = deviceSerialNumbers != null && deviceSerialNumbers.Any();
            if (isWithSerialNumbers)
            {
                Logger.Info("Can't perform request on solo device with non empty device list");
            }

            return isWithSerialNumbers;
        }

        public async Task SetEnginePower(
            bool isEngineOn,
            IEnumerable<string> deviceSerialNumbers = null)
        {
            DeviceSerialNumberList deviceList = this.ProcessDeviceList(deviceSerialNumbers);
            if (deviceList is null)
            {
                throw new ArgumentException("Device list is invalid");
            }

            // Engine state is recorded before the core call and stays even when the command then
            // fails and throws.
            _deviceEngineState.SetDeviceState(isEngineOn, deviceList.SaveDeviceList);

            CoreCmdResult cmdResult = await this.CoreService.SetEnginePower(isEngineOn, deviceList.CoreDeviceList).ConfigureAwait(false);
            this.HandleCoreCmdResult(cmdResult);
        }

        /// <summary>
        /// Reads the flag last stored for this serial number by a poll or a command.
        /// </summary>
        public bool GetDevicePower(string deviceSerialNumber) => _devicePowerState.GetDeviceState(deviceSerialNumber);

        public bool GetEnginePower(string deviceSerialNumber) => _deviceEngineState.GetDeviceState(deviceSerialNumber);
    }
}
