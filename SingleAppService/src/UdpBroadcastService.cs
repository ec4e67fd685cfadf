/*
 * Answers UDP device-discovery requests. Each `RunMethod` call waits for one datagram on the
 * listen port. It accepts either a legacy plain-text probe or a JSON packet, and for a
 * `DeviceSearch` command it replies to the sender's IP with the device's public info serialized as
 * JSON. Errors are logged rather than thrown, and "packet received" logging is limited to once
 * every five minutes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Services;
using PelriVel.SingleApp;

namespace SingleAppService
{
    public sealed class UdpBroadcastService : Service, IDisposable
    {
        private readonly UdpClient _udpListener;

        public UdpBroadcastService(IDevicePublicInfoProvider devicePublicInfoProvider, 
            UdpBroadcastServiceConfig config) : base("UdpBroadcastService", TimeSpan.Zero)
        {
            ListenPort = config.ListenPort;
            SendPort = config.SendPort;
            DevicePublicInfoProvider = devicePublicInfoProvider;
            _udpListener = new UdpClient();
            // Address reuse must be set before `Bind` for it to take effect. It lets other sockets
            // share the same port.
            _udpListener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _udpListener.Client.Bind(new IPEndPoint(IPAddress.Any, ListenPort));
            _udpListener.EnableBroadcast = true;
            // Reads the port back after binding. If the configured port is 0, the operating system
            // picks one, and `ListenPort` then reports that port.
            ListenPort = ((IPEndPoint)_udpListener.Client.LocalEndPoint).Port;
        }

        public int ListenPort { get; private set; }
        public int SendPort { get; }
        public IDevicePublicInfoProvider DevicePublicInfoProvider { get; }

        private DateTimeOffset _previousLogTime;

        protected override async Task RunMethod()
        {
            try
            {
                var receiveData = await _udpListener.ReceiveAsync().ConfigureAwait(false);
                var text = Encoding.UTF8.GetString(receiveData.Buffer);
                // Datagrams that cannot be parsed, and any command other than `DeviceSearch`, are
                // dropped without a reply.
                if (!TryParsePacket(text, out var packet))
                    return;

                if (packet.Command != "DeviceSearch")
                    return;

                // The reply goes to the sender's IP address but to the port named in the packet,
                // not to the datagram's source port.
                await SendBackResponse(receiveData.RemoteEndPoint.Address, packet.ResponsePort).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error("UdpBroadcastService service error: " + Utilities.GetMessage(ex));
            }
        }

        public bool TryParsePacket(string inputText, out UdpDiscoveryPacket packet)
        {
            // The legacy probe is mapped to a `DeviceSearch` packet that replies on `SendPort`.
            if (inputText == "Pelrotia") // old way for backward compatibility
            {
                packet = new UdpDiscoveryPacket("DeviceSearch", SendPort);
                return true;
            }

            try
            {
                packet = Utilities.DeserializeJson<UdpDiscoveryPacket>(inputText);
                // A packet that leaves `ResponsePort` at 0 falls back to the configured
                // `SendPort`.
                if (packet.ResponsePort == 0)
                {
                    packet.ResponsePort = SendPort;
                }
                return true;
            }
            catch
            {
                packet = null;
                return false;
            }
        }

        private void SmartLog(IPAddress address)
        {
            var now = Utilities.UtcTime;
            var logInterval = TimeSpan.FromMinutes(5);
            // `_previousLogTime` starts at `DateTimeOffset.MinValue`, so the first packet is
            // always logged, and after that at most one every five minutes.
            if (now - _previousLogTime > logInterval)
            {
                _previousLogTime = now;
                Logger.Debug($"Get UDP discovery packet from: {address}");
            }
        }

        private async Task SendBackResponse(IPAddress address, int port)
        {
            SmartLog(address);
            var info = await DevicePublicInfoProvider.GetDevicePublicInfo().ConfigureAwait(false);
            var json = Utilities.SerializeJson(info);
            var response = Encoding.UTF8.GetBytes(json);
            var remoteEndPoint = new IPEndPoint(address, port);
            // Sends on the listening socket itself, so the reply leaves from `ListenPort`.
            _udpListener.Send(response, response.Length, remoteEndPoint);
        }

        public void Dispose() => _udpListener.Dispose();
    }
}
