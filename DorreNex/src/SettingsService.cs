using System;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Platform;
using PelriVel.Services;
using PelriVel.Wifi;

namespace DorreNex
{
    /// <summary>
    /// Polls the platform's device settings and carries out their commands: a mode or screen
    /// command newer than the last one done, and the support SSH tunnel while it is asked for.
    /// </summary>
    public class SettingsService : Service
    {
        /// <summary>
        /// Held in memory only, so after a restart a command that is still present opens the tunnel
        /// again.
        /// </summary>
        private long? _sshTunnelCmdTime;

        public ICoreService CoreService { get; }
        public IPlatformService PlatformService { get; }
        public IDeviceModeManager DeviceModeManager { get; }
        public ISshTunnelHandler SshTunnelHandler { get; }
        public ILocalConfigProvider LocalConfigProvider { get; }
        public IPlatformSettingsParser PlatformSettingsParser { get; }
        public IConnectionStateService ConnectionStateService { get; }

        public SettingsService(
            ICoreService coreService,
            IPlatformService platformService,
            IDeviceModeManager deviceModeManager,
            ISshTunnelHandler sshTunnelHandler,
            ILocalConfigProvider localConfigProvider,
            IPlatformSettingsParser platformSettingsParser,
            IConnectionStateService connectionStateService,
            TimeSpan updateInterval)
            : base(nameof(SettingsService), updateInterval)
        {
            CoreService = coreService;
            PlatformService = platformService;
            DeviceModeManager = deviceModeManager;
            SshTunnelHandler = sshTunnelHandler;
            LocalConfigProvider = localConfigProvider;
            PlatformSettingsParser = platformSettingsParser;
            ConnectionStateService = connectionStateService;
        }

        protected override Task RunMethod() => RunIteration();

        public async Task RunIteration()
        {
            if (ConnectionStateService.CachedConnectionState != NetworkConnectionState.Ok)
            {
                return;
            }

            var response = await PlatformService.GetSettings().ConfigureAwait(false);
            if (response.IsError)
            {
                Logger.Debug($"Get settings error: status: {response.Status}");
                return;
            }

            var settings = PlatformSettingsParser.Parse(response.Value);
            var config = LocalConfigProvider.Config;

            // Each command is done once: its time is saved after it is carried out.
            if (settings.ModeCommand != null && settings.ModeCommand.Timestamp > config.ModeCmdTime)
            {
                Logger.Info($"Platform mode command: {settings.ModeCommand.DeviceMode}");
                await DeviceModeManager.SetDeviceMode(settings.ModeCommand.DeviceMode).ConfigureAwait(false);
                // Saved only after SetDeviceMode completes; if it throws, the same command is
                // tried again on the next run.
                config.ModeCmdTime = settings.ModeCommand.Timestamp;
                LocalConfigProvider.Save();
            }

            // A timestamp equal to the saved one counts as already done.
            if (settings.ScreenCommand != null && settings.ScreenCommand.Timestamp > config.ScreenCmdTime)
            {
                Logger.Info($"Platform screen command: {settings.ScreenCommand.Enable}");
                CoreService.SetScreenPower(settings.ScreenCommand.Enable);
                config.ScreenCmdTime = settings.ScreenCommand.Timestamp;
                LocalConfigProvider.Save();
            }

            await HandleSshTunnelCommand(settings.SshTunnelCommand).ConfigureAwait(false);
        }

        /// <summary>
        /// A new command opens the tunnel; the tunnel is closed once the command is gone.
        /// </summary>
        private async Task HandleSshTunnelCommand(SshTunnelCommand command)
        {
            if (command == null)
            {
                if (_sshTunnelCmdTime != null)
                {
                    // Stops only a tunnel this service started.
                    SshTunnelHandler.StopSshTunnel();
                    _sshTunnelCmdTime = null;
                }

                return;
            }

            // An equal timestamp means this command already opened the tunnel. A new timestamp
            // opens it again, because StartSshTunnel first stops any running tunnel.
            if (command.Timestamp == _sshTunnelCmdTime)
            {
                return;
            }

            var result = await SshTunnelHandler.StartSshTunnel().ConfigureAwait(false);
            Logger.Info($"Ssh tunnel start result: {result}");
            // A failed start is tried again at the next run.
            if (result.IsOk)
            {
                _sshTunnelCmdTime = command.Timestamp;
            }
        }
    }
}
