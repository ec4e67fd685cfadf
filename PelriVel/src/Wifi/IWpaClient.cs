using System;
using System.Threading.Tasks;

namespace PelriVel.Wifi
{
    /// <summary>
    /// Talks to wpa_supplicant: a liveness ping, per-interface state, and an asynchronous wait for
    /// a connection, bounded by a timeout.
    /// </summary>
    public interface IWpaClient
    {
        bool PingWpaClient();
        WpaState GetWpaState(string interfaceName);
        Task<bool> WaitForWpaSupplicantConnection(TimeSpan timeout);
    }
}
