// Stand-in for the ArtNet library's ArtNet.Sockets (not served), written from its callers:
// a UDP socket on the Art-Net port that hands on each ArtDmx packet it receives.
using System;

namespace ArtNet.Sockets
{
    public interface IArtNetSocket : IDisposable
    {
        /// <summary>
        /// Raised for every well-formed ArtDmx packet; other Art-Net packets are ignored.
        /// </summary>
        event EventHandler<ArtDmxPacket> DmxPacketReceived;

        void Open();

        void Close();
    }
}
