using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Platform;

namespace DorreNex
{
    /// <summary>
    /// Opens a reverse SSH tunnel to the support server: a new key pair is made, its public half is
    /// given to the platform, and ssh runs until the tunnel is stopped or the connection ends.
    /// </summary>
    public class SshTunnelHandler : ISshTunnelHandler
    {
        /// <summary>
        /// The ssh process of the current tunnel; null when none has been started or after a stop.
        /// </summary>
        private Process _tunnel;

        public ITerminal Terminal { get; }
        public IPlatformService PlatformService { get; }
        public SshTunnelHandlerConfig Config { get; }

        public SshTunnelHandler(ITerminal terminal, IPlatformService platformService, SshTunnelHandlerConfig config)
        {
            Terminal = terminal;
            PlatformService = platformService;
            Config = config;
        }

        public async Task<Result> StartSshTunnel()
        {
            // Any previous tunnel is stopped first, so at most one ssh process is held.
            StopSshTunnel();
            Logger.Info("Start ssh tunnel");

            var keyPath = Config.KeyFilePath;
            Utilities.CreateDirectory(Path.GetDirectoryName(keyPath));
            // Old keys are removed so ssh-keygen does not ask before overwriting; -q and the empty
            // -N also keep it from prompting.
            File.Delete(keyPath);
            File.Delete(keyPath + ".pub");
            var keygen = await Terminal.ExecuteAsync($"ssh-keygen -q -t ed25519 -N \"\" -f \"{keyPath}\"").ConfigureAwait(false);
            if (keygen.ExitCode != 0)
            {
                return Result.Fail(Error.UnknownError.Code, "Can't make ssh key: " + keygen.Output);
            }

            var response = await PlatformService.SetSshTunnelPublicKey(File.ReadAllText(keyPath + ".pub").Trim()).ConfigureAwait(false);
            if (!response.IsOk)
            {
                return Result.Fail(Error.UnknownError.Code, $"Can't send ssh public key: {response.Status}");
            }

            // BatchMode keeps ssh from prompting, and ExitOnForwardFailure makes it exit if the
            // remote port can't be bound. The process is not waited on, so Ok only means ssh was
            // started.
            _tunnel = Process.Start(new ProcessStartInfo("ssh",
                $"-N -i \"{keyPath}\" -o BatchMode=yes -o StrictHostKeyChecking=accept-new -o ExitOnForwardFailure=yes " +
                $"-R {Config.RemotePort}:127.0.0.1:{Config.LocalPort} -p {Config.Port} {Config.User}@{Config.Host}"));
            return Result.Ok();
        }

        public void StopSshTunnel()
        {
            if (_tunnel == null)
            {
                return;
            }

            Logger.Info("Stop ssh tunnel");
            // Killed only if it is still running; Dispose and the reset happen either way.
            if (!_tunnel.HasExited)
            {
                _tunnel.Kill();
            }

            _tunnel.Dispose();
            _tunnel = null;
        }
    }
}
