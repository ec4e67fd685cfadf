/*
 * Packet holding a command string and a response port; unlike Command, the port stays settable
 * after construction.
 */
namespace PelriVel.SingleApp
{
    public sealed class UdpDiscoveryPacket
    {
        public string Command { get; }

        public int ResponsePort { get; set; }

        public UdpDiscoveryPacket(string command, int responsePort)
        {
            Command = command;
            ResponsePort = responsePort;
        }
    }
}
