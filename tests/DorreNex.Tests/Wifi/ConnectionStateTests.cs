using System;
using System.IO.Abstractions;
using System.Threading.Tasks;
using DorreNex.Tests.PlatformService;
using HttpClientWrapper;
using Nito.AsyncEx;
using PelriVel;
using PelriVel.Wifi;
using PlatformService;
using Wifi;
using Xunit;

namespace DorreNex.Tests.Wifi
{
    public class ConnectionStateTests
    {
        [Fact]
        public async Task ConnectionStateSeesThePlatformAndThenNoInternet()
        {
            // Outside the private view this reruns the test inside it and returns.
            if (PrivateView.RunTestInside(GetType())) return;
            using var standIn = await PlatformStandIn.Start();
            var wifi = await WifiDevice.Start();
            var service = new LinuxConnectionStateService(new PingClient(HttpClientManager.GetClient(null)), wifi.Manager,
                new InterfaceInfoParser(wifi.Terminal, new FileSystem()), wifi.Terminal, new PlatformServiceRequestWrapper(),
                new DeviceTypeProvider(DeviceType.Box), new LinuxInterfaceStatsProvider(new FileSystem(), TimeSpan.FromMinutes(1)),
                new AsyncLock(), new ConnectionStateServiceConfig(TimeSpan.FromSeconds(2), standIn.EndPoint, TimeSpan.FromMinutes(1), TimeSpan.FromSeconds(40)));

            var reachable = await service.GetCurrentConnectionState();
            standIn.Stop();
            // The view has no network beyond this machine, so the internet check fails too.
            var unreachable = await service.GetCurrentConnectionState();

            Assert.Equal(NetworkConnectionState.Ok, reachable);
            Assert.Equal(NetworkConnectionState.NoInternet, unreachable);
        }
    }
}
