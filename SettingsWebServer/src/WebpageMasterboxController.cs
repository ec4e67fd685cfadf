/*
 * Serves the master box's settings web API by reading cached wall state, bootloader progress and
 * core settings from the injected services and returning JSON or a bare HTTP status. Child device
 * rows combine the cached wall status with the bootloader manager's queue, current task and
 * results, so each device's bootload state is derived again on every call. Bootloader write, reset
 * and cancel requests change the bootloader manager and then answer with the refreshed child
 * device list. The service device goes through the same bootloader lookups under one fixed serial
 * number, together with engine speed readings.
 */
using PelriVel;
using PelriVel.Box;
using PelriVel.Webpage;
using PelriVel.Wifi;
using PelriVel.WebServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using WebRequest = PelriVel.WebServer.WebRequest;
using WebResponse = PelriVel.WebServer.WebResponse;

namespace SettingsWebServer
{
    public class WebpageMasterboxController : IWebpageMasterboxController
    { 
        public ICoreService CoreService { get; }
        public IMediaPlayer MediaPlayer { get; }
        public IWallManager WallManager { get; }
        public IWifiManager WifiManager { get; }
        public IEmailProvider EmailProvider { get; }
        public IMessageManager MessageManager { get; }
        public IBoxWallActivator WallActivator { get; }
        public IDeviceModeManager DeviceModeManager { get; }
        public IBootloaderManager BootloaderManager { get; }
        public IInfoTableProvider InfoTableProvider { get; }
        public ISerialNumberProvider SerialNumberProvider { get; }
        public IWallSyncStatusProvider WallSyncStatusProvider { get; }
        public IEngineSpeedController EngineSpeedController { get; }

        public WebpageMasterboxController(
            ICoreService coreService,
            IMediaPlayer mediaPlayer,
            IWallManager wallManager,
            IWifiManager wifiManager,
            IEmailProvider emailProvider,
            IMessageManager messageManager,
            IBoxWallActivator wallActivator,
            IDeviceModeManager deviceModeManager,
            IBootloaderManager bootloaderManager,
            IInfoTableProvider infoTableProvider,
            ISerialNumberProvider serialNumberProvider,
            IWallSyncStatusProvider wallSyncStatusProvider,
            IEngineSpeedController engineSpeedController
            )
        {
            CoreService = coreService;
            MediaPlayer = mediaPlayer;
            WallManager = wallManager;
            WifiManager = wifiManager;
            EmailProvider = emailProvider;
            WallActivator = wallActivator;
            MessageManager = messageManager;
            DeviceModeManager = deviceModeManager;
            BootloaderManager = bootloaderManager;
            InfoTableProvider = infoTableProvider;
            SerialNumberProvider = serialNumberProvider;
            EngineSpeedController = engineSpeedController;
            WallSyncStatusProvider = wallSyncStatusProvider;
        }

        /// <summary>
        /// Awaits the core service for the NTP client flag, then pairs it with the player's current
        /// volume and the device mode translated for the webpage.
        /// </summary>
        public async Task<WebResponse> GetBoxSettings(WebRequest request)
        {
            bool isLocalNtpClientEnabled = await CoreService.IsLocalNtpClientEnabled().ConfigureAwait(false);
            WebpageDeviceMode deviceMode = Utils.GetWebpageDeviceMode(DeviceModeManager.DeviceMode);
            var settings = new BoxSettingsResponse(MediaPlayer.Volume, isLocalNtpClientEnabled, deviceMode);
            WebResponse response = WebServerUtils.SerializeJson(settings);

            return response;
        }

        public async Task<WebResponse> GetChildDevices(WebRequest request)
        {
            ChildDevicesResponse deviceResponse = GetChildDevicesResponse();
            return WebServerUtils.SerializeJson(deviceResponse);
        }

        /// <summary>
        /// Builds the list from the last cached wall status rather than querying devices. With no
        /// status or no devices it returns an empty list, write time 0, no emergency stop, an empty
        /// master serial and an empty info map, but still reports the bootloader package version.
        /// </summary>
        public ChildDevicesResponse GetChildDevicesResponse()
        {
            WallStatus wallStatus = WallManager.CachedWallStatus;
            string bootloaderVersion = BootloaderManager.GetBootloaderPackageVersion();
            if (wallStatus == null || wallStatus.DeviceStatuses.Count == 0)
            {
                return new ChildDevicesResponse(
                    Array.Empty<WebpageDeviceStatus>(),
                    bootloaderVersion,
                     0,
                     WebpageEmergencyStopStatus.False,
                     "",
                     new Dictionary<string, string>());
            }

            // One row per device. The bootloader version is blanked when the stator is not OK, and
            // the bootload columns come from the bootloader manager, keyed by serial number.
            List<WebpageDeviceStatus> deviceStatus = wallStatus.DeviceStatuses.Select(s => new WebpageDeviceStatus(
                serialNumber: s.SerialNumber,
                bootloaderVersion: s.IsStatorOk ? s.BootloaderVersion : "",
                updateProgress: GetBootloadProgress(s.SerialNumber),
                bootloadStatus: GetBootloadStatus(s.SerialNumber),
                deviceStatus: GetDeviceStatus(s),
                statusMessage: GetBootloadStatusMessage(s.SerialNumber),
                isDiagnosticScreenOn: MediaPlayer.IsChildDiagnosticScreenActive(s.SerialNumber),
                deviceInfoFields: InfoTableProvider.GetChildDeviceInfoTable(s)
                )).ToList();

            // Truncated to whole seconds, so 90.9 s is reported as 90.
            int expectedWriteTimeSeconds = (int)BootloaderManager.ExpectedWriteTime.TotalSeconds;
            // Lists every device flagged as emergency stop master, which may be none or several,
            // next to the wall-wide cached stop flag.
            List<string> emergencyStopMasters = wallStatus.DeviceStatuses
                .Where(s => s.IsEmergencyStopMaster())
                .Select(s => s.SerialNumber)
                .ToList();
            WebpageEmergencyStopStatus webpageEmergencyStopStatus =
                new WebpageEmergencyStopStatus(WallManager.CachedEmergencyStopActivated, emergencyStopMasters);

            return new ChildDevicesResponse(deviceStatus,
                bootloaderVersion,
                expectedWriteTimeSeconds,
                webpageEmergencyStopStatus,
                SerialNumberProvider.SerialNumber,
                InfoTableProvider.GetMasterBoxInfo());
        }

        /// <summary>
        /// The checks are ordered and the first match wins. A device in boot mode is an Error even
        /// when its stator or power is down. A running device whose mode differs from this box's
        /// mode is also an Error.
        /// </summary>
        private ChildDeviceStatus GetDeviceStatus(WallChildDeviceStatus deviceStatus)
        {
            if (deviceStatus.IsInBootMode())
            {
                return ChildDeviceStatus.Error;
            }
            else if (!deviceStatus.IsStatorOk)
            {
                return ChildDeviceStatus.NoConnection;
            }
            else if (!deviceStatus.IsPowerOk)
            {
                return ChildDeviceStatus.DeviceTurnedOff;
            }
            else if (deviceStatus.AreAnyErrors() ||
                deviceStatus.DeviceMode != DeviceModeManager.DeviceMode)
            {
                return ChildDeviceStatus.Error;
            }

            return ChildDeviceStatus.DeviceTurnedOn;
        }

        /// <summary>
        /// Scales the stored fraction to a percentage, e.g. Progress 0.456 gives 45.6, rounded to
        /// 46. Math.Round rounds midpoints to even, so 0.125 gives 12.
        /// </summary>
        private int GetBootloadProgress(string deviceSerialNumber)
        {
            if (BootloaderManager.Results.TryGetValue(deviceSerialNumber, out WriteBootloaderStatus result))
            {
                int progress = (int)Math.Round(result.Progress * 100);
                return progress;
            }

            return 0; // 0 means that the bootloader was not requested for this device
        }

        /// <summary>
        /// Precedence runs: an active write, then a missing result (Queue or Default), then expired
        /// and cancelled results, then queued, then Ok against any other result. So a device with a
        /// cancelled result that is queued again shows Error, not Queue, until its result is reset.
        /// </summary>
        private WebpageDeviceBootloadStatus GetBootloadStatus(string deviceSerialNumber)
        {
            bool queued = BootloaderManager.TaskQueue.Any(t => t.DeviceSerialNumber == deviceSerialNumber);
            bool isActive = BootloaderManager.CurrentTask?.DeviceSerialNumber == deviceSerialNumber;

            if (isActive)
            {
                return WebpageDeviceBootloadStatus.Updating;
            }

            if (!BootloaderManager.Results.TryGetValue(deviceSerialNumber, out WriteBootloaderStatus result))
            {
                return queued ? WebpageDeviceBootloadStatus.Queue : WebpageDeviceBootloadStatus.Default;
            }

            // A result from before the last firmware update counts as expired (the default status)
            // instead of finished.
            if (result.Status == BootloaderStatus.OkAfterFirmwareUpdate)
            {
                return WebpageDeviceBootloadStatus.Default;
            }

            // A cancelled write has stopped; it is shown as an error with the cancel message.
            if (result.Status == BootloaderStatus.Cancelled)
            {
                return WebpageDeviceBootloadStatus.Error;
            }

            if (queued)
            {
                return WebpageDeviceBootloadStatus.Queue;
            }

            return result.Status == BootloaderStatus.Ok ? WebpageDeviceBootloadStatus.Success : WebpageDeviceBootloadStatus.Error;
        }

        /// <summary>
        /// Derives the status again rather than reusing the row's value. Only Success and Error
        /// with a stored result get a message, looked up under the BootloaderStatus key, so
        /// Updating and Default give an empty string.
        /// </summary>
        private string GetBootloadStatusMessage(string deviceSerialNumber)
        {
            WebpageDeviceBootloadStatus status = GetBootloadStatus(deviceSerialNumber);

            if (status == WebpageDeviceBootloadStatus.Queue)
            {
                return "In queue";
            }
            else if ((status == WebpageDeviceBootloadStatus.Success || status == WebpageDeviceBootloadStatus.Error) &&
                BootloaderManager.Results.TryGetValue(deviceSerialNumber, out WriteBootloaderStatus bootloadStatus))
            {
                return MessageManager.GetMessage("BootloaderStatus", bootloadStatus.Status);
            }

            return "";
        }

        // Device Status
        public Task<WebResponse> GetServiceDeviceStatus(WebRequest request)
        {
            return WebServerUtils.SerializeJsonAsync(GetServiceDeviceStatus());
        }

        /// <summary>
        /// Reports the service device with the same progress, status and message lookups as child
        /// devices, keyed by a fixed serial number that ResetServiceDeviceStatus also clears.
        /// </summary>
        public async Task<ServiceDeviceResponse> GetServiceDeviceStatus()
        {
            string version = BootloaderManager.GetBootloaderPackageVersion();
            string serialNumber = "H-R4294967295";
            var deviceStatus = new ServiceDeviceStatus(GetBootloadProgress(serialNumber), GetBootloadStatus(serialNumber), GetBootloadStatusMessage(serialNumber));
            // -1 stands for an unavailable speed; see getEngineSpeed.
            int rpm = await getEngineSpeed().ConfigureAwait(false);
            var rpmStatus = new ServiceDeviceRpm(EngineSpeedController.AvailableEngineSpeeds, rpm);
            var response = new ServiceDeviceResponse(deviceStatus, version, rpmStatus);
            return response;
        }

        // Diagnostics
        public async Task<WebResponse> SetDiagnosticScreenStatusForAll(WebRequest request)
        {
            // Sends the toggle to every device via the broadcast list. Any result other than Ok
            // becomes a 500 response; otherwise the requested state is echoed back.
            bool isEnabled = request.GetJsonField<bool>("enableScreen");
            CoreCmdResult response =
                await MediaPlayer.ToggleDiagnosticScreen(isEnabled, Constants.BroadcastDeviceList).ConfigureAwait(false);

            if (response != CoreCmdResult.Ok)
            {
                return HttpStatusCode.InternalServerError;
            }

            var output = new { screenEnabled = isEnabled };

            WebResponse webResponse = WebServerUtils.SerializeJson(output);
            return webResponse;
        }

        // Bootloader

        public void WriteBootloader(IReadOnlyCollection<string> deviceSerialNumbers)
        {
            Logger.Debug("Write bootloader request");

            // Filters the requested serials before queuing. A serial with no cached status is
            // kept, and a known device is kept only when its stator reports OK, so known devices
            // with a failed stator are never passed to the bootloader manager.
            string bootloaderFilePath = BootloaderManager.BootloaderFilePath;
            List<string> deviceSerialNumbersToWrite =
                deviceSerialNumbers.Where(sn =>
                {
                    WallChildDeviceStatus deviceStatus = GetCachedDeviceStatus(sn);
                    if (deviceStatus == null)
                    {
                        return true;
                    }

                    return deviceStatus.IsStatorOk; // the stator must be ok (boot or main)
                }).ToList();

            BootloaderManager.WriteBootloader(bootloaderFilePath, deviceSerialNumbersToWrite);
        }

        /// <summary>
        /// The null-conditional chain returns null when the manager, the cached status or its list
        /// is missing, and WriteBootloader then keeps that serial.
        /// </summary>
        private WallChildDeviceStatus GetCachedDeviceStatus(string serialNumber)
        {
            return WallManager?.CachedWallStatus?.DeviceStatuses?
                .FirstOrDefault(d => d.SerialNumber == serialNumber);
        }

        public Task<WebResponse> InstallFirmware(WebRequest request)
        {
            // Queues writes for the broadcast list first, so the status returned afterwards
            // already reflects the queued or active write.
            WriteBootloader(Constants.BroadcastDeviceList);
            return GetServiceDeviceStatus(request);
        }

        public async Task<WebResponse> IsWallSynced(WebRequest request)
        {
            return WebServerUtils.SerializeJson(new { isWallSynced = WallSyncStatusProvider.IsWallSynced() });
        }

        public async Task<WebResponse> StartWallActivation(WebRequest request)
        {
            // A missing email is passed on as an empty string.
            string email = EmailProvider.Email ?? "";

            // Activation runs in the background and the request answers OK at once, so whether
            // activation succeeds is not part of this response.
            _ = Task.Run(() => WallActivator.ActivateWall(email));

            return HttpStatusCode.OK;
        }

        public async Task<WebResponse> SetWallPower(WebRequest request)
        {
            bool isTurnedOn = request.GetJsonField<bool>("setPower");
            // Returns OK once the broadcast power call has completed.
            await WallManager.SetDevicePower(isTurnedOn, Constants.BroadcastDeviceList).ConfigureAwait(false);
            return HttpStatusCode.OK;
        }

        public Task<WebResponse> SyncBoxNetworks(WebRequest request)
        {
            // Copies the stored Wi-Fi networks into core format, leaving out any network whose
            // SSID equals the fixed string. The core's command result is passed through as the web
            // response.
            List<CoreNetworkConfig> networkConfigs = WifiManager.Config.NetworkConfigs
                .Where(c => c.Ssid != "hcdfskjdfdfshkuid")
                .Select(CoreNetworkConfig.FromNetworkConfig)
                .ToList();

            Task<CoreCmdResult> task = CoreService.SyncBoxNetworks(new SyncNetworksMessage(networkConfigs));
            return task.CoreCmdResultToWebResponse();
        }

        // Bootloader

        public Task<WebResponse> WriteBootloader(WebRequest request)
        {
            // Each of these bootloader requests changes the bootloader manager and answers with
            // the refreshed child device list, so the page can redraw from one response.
            List<string> deviceSerialNumbers = request.GetJsonField<List<string>>("devices");
            WriteBootloader(deviceSerialNumbers);
            return GetChildDevices(request);
        }

        public Task<WebResponse> ResetBootloaderStatus(WebRequest request)
        {
            string deviceName = request.GetJsonField<string>("deviceName");
            // Clears the stored result for the named device, which returns its status to Default
            // unless it is queued or active.
            BootloaderManager.ResetResult(deviceName);
            return GetChildDevices(request);
        }

        public Task<WebResponse> CancelBootloaderUpdate(WebRequest request)
        {
            // Cancel takes no serial number and is applied to the bootloader manager as a whole.
            BootloaderManager.Cancel();
            return GetChildDevices(request);
        }

        public async Task<WebResponse> ResetServiceDeviceStatus(WebRequest request)
        {
            // Clears the service device result under the same fixed serial number that
            // GetServiceDeviceStatus reads.
            BootloaderManager.ResetResult("H-R4294967295");
            return HttpStatusCode.OK;
        }

        private async Task<int> getEngineSpeed()
        {
            // A null speed maps to -1; otherwise the value is truncated toward zero, so 1499.9
            // becomes 1499.
            float? engineSpeed = await EngineSpeedController.GetEngineSpeed().ConfigureAwait(false);
            if (engineSpeed == null)
            {
                return -1;
            }
            return (int)engineSpeed.Value;
        }
    }
}
