using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DorreNex.Tests.Wifi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorreNex.Tests.SingleApp
{
    /// <summary>
    /// UDP discovery of the running DorreNexApp, with the test playing the searching app.
    /// </summary>
    public class DiscoveryTests
    {
        [Fact]
        public async Task DeviceSearchIsAnsweredWithThePublicInfo()
        {
            if (PrivateView.RunTestInside(typeof(DiscoveryTests)))
            {
                return;
            }

            using var device = await App.Start("device-1");
            var settings = device.Config.UdpBroadcastServiceSettings;
            var devicePort = new IPEndPoint(IPAddress.Loopback, settings.ListenPort);
            // Port 0 lets the system choose a port. That port is sent as responsePort, so the
            // answer comes back to this socket.
            using var app = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // The plain-text search of older apps is answered on the configured send port.
            using var oldApp = new UdpClient(new IPEndPoint(IPAddress.Loopback, settings.SendPort));
            var port = ((IPEndPoint)app.Client.LocalEndPoint).Port;

            await app.SendAsync(Encoding.UTF8.GetBytes($"{{\"command\":\"DeviceSearch\",\"responsePort\":{port}}}"), devicePort);
            // The timeout makes a missing answer fail the test instead of hanging it.
            var answer = JObject.Parse(Encoding.UTF8.GetString((await app.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(10))).Buffer));
            await oldApp.SendAsync(Encoding.UTF8.GetBytes("Pelrotia"), devicePort);
            var oldAnswer = JObject.Parse(Encoding.UTF8.GetString((await oldApp.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(10))).Buffer));

            Assert.Equal(("device-1", "BOX000000001"), ((string)answer["deviceId"], (string)answer["name"]));
            Assert.Equal("device-1", (string)oldAnswer["deviceId"]);
        }
    }
}
