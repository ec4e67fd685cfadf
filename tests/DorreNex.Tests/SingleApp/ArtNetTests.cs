using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ArtNet.Crm;
using ArtNet.Sockets;
using DorreNex.Tests.DorreNex;
using DorreNex.Tests.Wifi;
using PelriVel;
using Xunit;

namespace DorreNex.Tests.SingleApp
{
    /// <summary>
    /// Art-Net on the running DorreNexApp (a Box), with the test playing the lighting desk.
    /// </summary>
    public class ArtNetTests
    {
        [Fact]
        public async Task ArtDmxPacketSetsWhatItsChannelsMapToAndOneOutOfSequenceIsDropped()
        {
            if (PrivateView.RunTestInside(typeof(ArtNetTests)))
            {
                return;
            }

            using var device = await DorreNexDevice.Start();
            foreach (var code in new[] { CoreCmdCode.TurnDeviceOn, CoreCmdCode.SetBrightness, CoreCmdCode.SetColor, CoreCmdCode.SendPlayerCommand })
            {
                device.Core.Replies[(int)code] = "OK";
            }
            using var desk = new UdpClient();
            var box = new IPEndPoint(IPAddress.Loopback, ArtNetSocket.Port);
            Task Send(byte sequence, byte power, byte playerCommand)
            {
                var channels = new byte[ArtNetChannels.All.Max()];
                channels[ArtNetChannels.Power - 1] = power;
                channels[ArtNetChannels.PlayerCommand - 1] = playerCommand;
                return desk.SendAsync(new ArtDmxPacket(sequence, 14, 0, channels).ToArray(), box).AsTask();
            }

            await Send(1, 255, 10);
            await device.CoreGot(CoreCmdCode.TurnDeviceOn, v => true);
            await device.CoreGot(CoreCmdCode.SendPlayerCommand, v => v.StartsWith("play;"));
            await Send(1, 0, 20);
            await Send(2, 255, 30);
            await device.CoreGot(CoreCmdCode.SendPlayerCommand, v => v.StartsWith("stop;"));

            Assert.DoesNotContain(device.Core.Received, m => (int)m["code"] == (int)CoreCmdCode.TurnDeviceOff || ((string)m["value"] ?? "").StartsWith("pause;"));
        }
    }
}
