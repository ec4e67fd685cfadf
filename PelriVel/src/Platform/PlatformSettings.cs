/*
 * Immutable value holders for device commands, licenses and an emergency-stop device list, plus
 * DeviceSettings, which bundles them for one device. Each command carries a long timestamp beside
 * its payload. DeviceSettings validates its identity and licenses on construction but accepts null
 * commands.
 */
using System;
using System.Collections.Generic;

namespace PelriVel.Platform
{
    public sealed class ModeCommand
    {
        public ModeCommand(DeviceMode deviceMode, long timestamp)
        {
            DeviceMode = deviceMode;
            Timestamp = timestamp;
        }

        public DeviceMode DeviceMode { get; }

        public long Timestamp { get; }
    }

    public sealed class ScreenCommand
    {
        public ScreenCommand(bool enable, long timestamp)
        {
            Enable = enable;
            Timestamp = timestamp;
        }

        public bool Enable { get; }

        public long Timestamp { get; }
    }

    public sealed class SshTunnelCommand
    {
        public SshTunnelCommand(long timestamp) => Timestamp = timestamp;

        public long Timestamp { get; }
    }

    public sealed class PlatformLicense
    {
        /// <summary>
        /// ExpireAt is nullable, so a license may carry no expiry value.
        /// </summary>
        public PlatformLicense(long? expireAt) => ExpireAt = expireAt;

        public long? ExpireAt { get; }
    }

    public sealed class EmergencyStopLog
    {
        public EmergencyStopLog(IReadOnlyList<Device> devices) => Devices = devices;

        public IReadOnlyList<Device> Devices { get; }

        /// <summary>
        /// One device in the stop log, identified only by its serial number.
        /// </summary>
        public sealed class Device
        {
            public Device(string serialNumber) => SerialNumber = serialNumber;

            public string SerialNumber { get; }
        }
    }

    public sealed class DeviceSettings
    {

        /// <summary>
        /// The three licenses must be non-null, while any of the three commands may be null, so
        /// readers of ModeCommand, ScreenCommand and SshTunnelCommand must check for null.
        /// </summary>
        public DeviceSettings(
            string deviceId,
            string clientId,
            DeviceLicense demoLicense,
            DeviceLicense syncLicense,
            DeviceLicense timeLicense,
            ModeCommand modeCommand,
            ScreenCommand screenCommand,
            SshTunnelCommand sshTunnelCommand)
        {
            // Checked first, so a bad device id throws before any license is checked.
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new ArgumentException("message", nameof(deviceId));
            }

            DeviceId = deviceId;
            ClientId = clientId;
            // Each null license throws ArgumentNullException naming its parameter. They are
            // checked in the order demo, sync, time, so only the first null one is reported.
            DemoLicense = demoLicense ?? throw new ArgumentNullException(nameof(demoLicense));
            SyncLicense = syncLicense ?? throw new ArgumentNullException(nameof(syncLicense));
            TimeLicense = timeLicense ?? throw new ArgumentNullException(nameof(timeLicense));
            ModeCommand = modeCommand;
            ScreenCommand = screenCommand;
            SshTunnelCommand = sshTunnelCommand;
        }

        public string DeviceId { get; }

        public string ClientId { get; }

        public DeviceLicense DemoLicense { get; }

        public DeviceLicense SyncLicense { get; }

        public DeviceLicense TimeLicense { get; }

        public ModeCommand ModeCommand { get; }

        public ScreenCommand ScreenCommand { get; }

        public SshTunnelCommand SshTunnelCommand { get; }
    }
}
