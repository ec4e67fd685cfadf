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
            // Outside the private view this runs the test again in a new view and returns.
            // Everything below runs only inside it.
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
            Task Send(byte sequence, byte power, byte playerCommand, byte brightness = 0, byte green = 0)
            {
                // Channel numbers start at 1, so the array is as long as the highest channel and
                // channel n sits at index n - 1.
                var channels = new byte[ArtNetChannels.All.Max()];
                (channels[ArtNetChannels.Brightness - 1], channels[ArtNetChannels.Red - 1], channels[ArtNetChannels.Green - 1], channels[ArtNetChannels.Blue - 1]) = (brightness, 200, green, 50);
                channels[ArtNetChannels.Power - 1] = power;
                channels[ArtNetChannels.PlayerCommand - 1] = playerCommand;
                return desk.SendAsync(new ArtDmxPacket(sequence, 14, 0, channels).ToArray(), box).AsTask();
            }

            await Send(1, 255, 10);
            await device.CoreGot(CoreCmdCode.TurnDeviceOn, v => true);
            await device.CoreGot(CoreCmdCode.SendPlayerCommand, v => v.StartsWith("play;"));
            // This repeats sequence 1, so it is dropped. The final assertion checks that no
            // TurnDeviceOff or pause came of it.
            await Send(1, 0, 20);
            await Send(2, 255, 30);
            await device.CoreGot(CoreCmdCode.SendPlayerCommand, v => v.StartsWith("stop;"));
            // A brightness resets the colour; green changing alone then sets all three from the packet.
            await Send(3, 255, 30, brightness: 255);
            // A channel value of 255 reaches the core as brightness "100".
            await device.CoreGot(CoreCmdCode.SetBrightness, v => v == "100");
            await Send(4, 255, 30, brightness: 255, green: 101);
            // Red 200 and blue 50 are fixed in Send, so only green differs from the earlier
            // packets.
            await device.CoreGot(CoreCmdCode.SetColor, v => v == "200;101;50");

            Assert.DoesNotContain(device.Core.Received, m => (int)m["code"] == (int)CoreCmdCode.TurnDeviceOff || ((string)m["value"] ?? "").StartsWith("pause;"));
        }
    }
}
