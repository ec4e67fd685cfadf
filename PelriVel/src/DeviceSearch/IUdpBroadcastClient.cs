/*
 * Broadcasts a byte message through one given network adapter.
 */
using System.Net.NetworkInformation;

namespace PelriVel.DeviceSearch
{
    public interface IUdpBroadcastClient
    {
        void Broadcast(NetworkInterface adapter, byte[] message);
    }
}
