/*
 * Queries wpa_supplicant by running wpa_cli commands on the injected terminal. The state query
 * checks the interface name, runs status and parses its wpa_state line. The ping expects a PONG
 * reply on wlan0 and turns any exception into false. The wait method repeats the ping every 700 ms
 * until it succeeds or the timeout passes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Wifi;

namespace Wifi
{
    public class WpaClient : IWpaClient
    {
        public WpaClient(ITerminal terminal)
        {
            Terminal = terminal;
        }

        public ITerminal Terminal { get; }

        public WpaState GetWpaState(string interfaceName)
        {
            // Only letters, digits and _ - . : are allowed, because the name goes straight into
            // the command line; a null or empty name skips the check and runs status without -i.
            if (!string.IsNullOrEmpty(interfaceName) && !interfaceName.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.' || c == ':'))
            {
                Logger.Warn("Invalid interface name for wpa state query");
                return new WpaState(null);
            }
            string foundStatusRow = Terminal.Execute(string.IsNullOrEmpty(interfaceName) ? "wpa_cli status" : $"wpa_cli -i{interfaceName} status").Output
                .Split('\n')
                .FirstOrDefault(s => s.StartsWith("wpa_state=", StringComparison.Ordinal));
            // A missing wpa_state line leaves state null; for example, the line
            // "wpa_state=COMPLETED" gives "COMPLETED".
            string? state = foundStatusRow?.Substring("wpa_state=".Length).Trim();
            Logger.Debug("wpa state is " + state);
            return new WpaState(state);
        }

        public bool PingWpaClient()
        {
            try
            {
                string result = Terminal.Execute("wpa_cli -iwlan0 ping").Output.Trim();
                return result == "PONG";
            }
            #pragma warning disable CA1031
            catch (Exception exception)
            #pragma warning restore CA1031
            {
                Logger.Warn("Can't ping WPA client: " + exception.Message);
                return false;
            }
        }

        public async Task<bool> WaitForWpaSupplicantConnection(TimeSpan timeout)
        {
            var startTime = Utilities.UtcTime;
            // Elapsed time is checked before each ping, so a zero timeout returns false without
            // pinging.
            while(Utilities.UtcTime - startTime < timeout)
            {
                if(PingWpaClient())
                {
                    return true;
                }
                Logger.Debug("Waiting for wpa_supplicant");
                await Task.Delay(TimeSpan.FromMilliseconds(700d)).ConfigureAwait(false);
            }
            return false;
        }
    }
}
