using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DorreNex.Tests.Wifi;
using PelriVel;
using Xunit;

namespace DorreNex.Tests.DorreNex
{
    public class StartTests
    {
        [Fact]
        public async Task StartedServiceAnswersOnEveryLink()
        {
            if (PrivateView.RunTestInside(GetType()))
            {
                return;
            }

            using var device = await DorreNexDevice.Start();
            using var http = new HttpClient();

            var page = await http.GetAsync(device.Config.WebpageSettings.Uri + "login.html");
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);

            var info = await http.GetStringAsync(device.Config.AppServiceSettings.EndPoint + "DevicePublicInfo");
            Assert.Contains("BOX000000001", info);

            // The local socket takes SendPort and the query goes to ListenPort. The reply is
            // awaited on SendPort, and the ten-second limit turns a missing reply into a failure
            // instead of a hang.
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, device.Config.UdpBroadcastServiceSettings.SendPort));
            await udp.SendAsync(Encoding.UTF8.GetBytes("Pelrotia"), new IPEndPoint(IPAddress.Loopback, device.Config.UdpBroadcastServiceSettings.ListenPort));
            var answer = await udp.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Contains("BOX000000001", Encoding.UTF8.GetString(answer.Buffer));

            // The core's notice of a new mode reaches the program.
            await device.Core.Send("cmd", (int)CoreCmdCode.OperationModeUpdated, "OPERATION_MODE_UPDATED", ((int)DeviceMode.Player).ToString());
            // The mode notice is handled asynchronously, so this polls up to 100 × 50 ms, about 5
            // s. The assert below reports a timeout.
            for (int i = 0; i < 100 && device.Program.DeviceModeManager.DeviceMode != DeviceMode.Player; i++)
            {
                await Task.Delay(50);
            }

            Assert.Equal(DeviceMode.Player, device.Program.DeviceModeManager.DeviceMode);
        }
    }
}
