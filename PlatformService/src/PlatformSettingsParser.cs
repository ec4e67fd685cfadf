using System;
using System.Collections.Generic;
using PelriVel;
using PelriVel.Platform;

namespace PlatformService
{
    /// <summary>
    /// Turns the platform settings into device settings: each licence comes from the feature of
    /// its name and is expired when the platform sends no such feature; the "mode", "screen" and
    /// "sshTunnel" commands become the mode, screen and SSH commands.
    /// </summary>
    public class PlatformSettingsParser : IPlatformSettingsParser
    {
        public DeviceSettings Parse(PlatformDeviceSettings settings)
        {
            return new DeviceSettings(
                settings.DeviceId,
                settings.ClientId,
                GetLicense(settings, LicenseType.Demo),
                GetLicense(settings, LicenseType.Sync),
                GetLicense(settings, LicenseType.Time),
                GetModeCommand(settings),
                GetScreenCommand(settings),
                GetSshTunnelCommand(settings));
        }

        /// <summary>
        /// A feature without an expiry time never expires.
        /// </summary>
        private static DeviceLicense GetLicense(PlatformDeviceSettings settings, LicenseType type)
        {
            if (!settings.Licenses.TryGetValue(type.ToString().ToLowerInvariant(), out var license) || license == null)
            {
                return DeviceLicense.ExpiredLicense;
            }

            return license.ExpireAt.HasValue ? new DeviceLicense(license.ExpireAt.Value) : DeviceLicense.EndlessLicense;
        }

        private static ModeCommand GetModeCommand(PlatformDeviceSettings settings)
        {
            var command = GetCommand(settings, "mode");
            var mode = command?.Data?["mode"]?.ToString();
            if (mode == null || !Enum.TryParse(mode, true, out DeviceMode deviceMode))
            {
                return null;
            }

            return new ModeCommand(deviceMode, command.Timestamp ?? 0);
        }

        private static ScreenCommand GetScreenCommand(PlatformDeviceSettings settings)
        {
            var command = GetCommand(settings, "screen");
            var enable = command?.Data?["enable"];
            return enable == null ? null : new ScreenCommand((bool)enable, command.Timestamp ?? 0);
        }

        private static SshTunnelCommand GetSshTunnelCommand(PlatformDeviceSettings settings)
        {
            var command = GetCommand(settings, "sshTunnel");
            return command == null ? null : new SshTunnelCommand(command.Timestamp ?? 0);
        }

        private static PlatformCommand GetCommand(PlatformDeviceSettings settings, string name)
            => settings.Commands.TryGetValue(name, out var command) ? command : null;
    }
}
