using System;
using System.Threading.Tasks;

namespace PelriVel.Wifi
{
    /// <summary>
    /// Checks reachability over HTTP within a timeout, returning true on success.
    /// </summary>
    public interface IPingClient
    {
        Task<bool> HttpPing(string address, TimeSpan timeout);
    }
}
