/*
 * Starts an SSH tunnel asynchronously, returning a Result, and stops it.
 */
using System.Threading.Tasks;

namespace PelriVel.Platform
{
    public interface ISshTunnelHandler
    {
        Task<Result> StartSshTunnel();

        void StopSshTunnel();
    }
}
