// Stand-in for the ArtNet library's ArtNet.Sockets (not served), written from its callers:
// listens on UDP 6454, the Art-Net port, on every local address.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using PelriVel;

namespace ArtNet.Sockets
{
    public sealed class ArtNetSocket : IArtNetSocket
    {
        public const int Port = 6454;

        private UdpClient _udpClient;

        public event EventHandler<ArtDmxPacket> DmxPacketReceived;

        public void Open()
        {
            var udpClient = new UdpClient();
            udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, Port));
            _udpClient = udpClient;
            Task.Run(() => Receive(udpClient));
        }

        private async Task Receive(UdpClient udpClient)
        {
            while (true)
            {
                UdpReceiveResult result;
                try
                {
                    result = await udpClient.ReceiveAsync().ConfigureAwait(false);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException ex)
                {
                    Logger.Debug($"Art-Net socket closed: {ex.Message}");
                    return;
                }

                var packet = ArtDmxPacket.Parse(result.Buffer);
                if (packet != null)
                {
                    DmxPacketReceived?.Invoke(this, packet);
                }
            }
        }

        public void Close()
        {
            _udpClient?.Dispose();
            _udpClient = null;
        }

        public void Dispose() => Close();
    }
}
