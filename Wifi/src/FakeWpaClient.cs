/*
 * Answers every WPA client query with fixed values (a completed state, an immediately successful
 * wait and a successful ping) without running commands.
 */
using System;
using System.Threading.Tasks;
using PelriVel.Wifi;

namespace Wifi
{
    public class FakeWpaClient : IWpaClient
    {
        public WpaState GetWpaState(string interfaceName) => WpaState.CompletedWpaState;

        public Task<bool> WaitForWpaSupplicantConnection(TimeSpan timeout) => Task.FromResult(true);

        public bool PingWpaClient() => true;
    }
}
