using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DorreNex.Tests.Box;
using PelriVel;
using PelriVel.Box;
using PelriVel.Webpage;
using PelriVel.Wifi;
using Wifi;
using Xunit;
using RequestController = BaseRequestController.BaseRequestController;

namespace DorreNex.Tests.Wifi
{
    public class WifiTests
    {
        [Fact]
        public async Task ScanListsTheNetworksWithoutTheServiceNetwork()
        {
            // Every test opens this way; when the call returns true, the rest of the body is
            // skipped here.
            if (PrivateView.RunTestInside(GetType())) return;
            // The scan lists three names, one of them the service network, so the filter below has
            // something to drop.
            File.WriteAllLines(Path.Combine(PrivateView.StateFolder, "scan"), new[] { "Home", Constants.ServiceNetworkSsid, "Cafe" });
            var wifi = await WifiDevice.Start();
            var service = new UpdateNetworksService(wifi.Manager, Stub<IConnectionStateService>.Create(),
                new UpdateNetworkServiceConfig { ScanResultsDelay = TimeSpan.FromMilliseconds(10), ScanInterval = TimeSpan.FromMilliseconds(100) });

            await service.Initialize();
            await service.Start();
            // Wait up to 100 × 50 ms = 5 s until all three names, service network included, have
            // been scanned.
            for (int i = 0; i < 100 && wifi.Manager.GetAvailableNetworkNames().Count < 3; i++)
            {
                await Task.Delay(50);
            }
            service.Stop();

            // The user list must leave out the service network and keep the scan order.
            Assert.Equal(new[] { "Home", "Cafe" }, wifi.Manager.GetAvailableUserNetworkNames());
        }

        [Fact]
        public async Task NetworksAreAddedEditedAndDeletedAndAShortWpa2PasswordIsRefused()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            var wifi = await WifiDevice.Start();
            var controller = new RequestController(Stub<ICoreService>.Create(), Stub<IMediaPlayer>.Create(), Stub<IDeviceActivator>.Create(),
                Stub<IWallManager>.Create(), wifi.Manager, Stub<IMessageManager>.Create(("GetMessage", a => a[1].ToString())),
                Stub<IDeviceInfoProvider>.Create(), new global::BaseRequestController.BaseRequestControllerConfig(1000, 240, 30, 60));

            // The refused result is checked at the end, so the later steps also run after a
            // refused add.
            var refused = controller.AddNetwork("Home", WifiSecurityType.Wpa2, "short", false);
            Assert.Equal(nameof(AddNetworkStatus.AddNetwork), controller.AddNetwork("Home", WifiSecurityType.Wpa2, "password-1", false).Message);
            // Adding a name that already exists updates that network instead of adding a second
            // one.
            Assert.Equal(nameof(AddNetworkStatus.UpdateNetwork), controller.AddNetwork("Home", WifiSecurityType.Wpa2, "password-2", false).Message);
            Assert.True(controller.AddNetwork("Cafe", WifiSecurityType.None, null, false).IsOk);
            // Read the file before removal, so the check below shows that password-2 replaced
            // password-1.
            var edited = File.ReadAllText(wifi.Provider.ConfigPath);
            Assert.Equal(HttpStatusCode.OK, controller.RemoveNetwork("Home"));
            // Removing a name that is no longer there is a bad request.
            Assert.Equal(HttpStatusCode.BadRequest, controller.RemoveNetwork("Home"));

            Assert.False(refused.IsOk);
            Assert.Equal(nameof(AddNetworkStatus.TooShortWpa2Password), refused.Message);
            Assert.Contains("psk=\"password-2\"", edited);
            Assert.DoesNotContain("password-1", edited);
            Assert.DoesNotContain("Home", File.ReadAllText(wifi.Provider.ConfigPath));
            // The supplicant was told to reload the file.
            var loaded = wifi.Terminal.Execute("wpa_cli -iwlan0 list_networks").Output;
            Assert.Contains("Cafe", loaded);
            Assert.DoesNotContain("Home", loaded);
        }

        [Fact]
        public async Task SelectedNetworkBecomesTheCurrentOne()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            var wifi = await WifiDevice.Start(DeviceType.BrowserPlayer);
            var home = new Wpa2NetworkConfig("Home", "password-1", false);
            wifi.Manager.AddNetwork(home);
            wifi.Manager.AddNetwork(new OpenNetworkConfig("Cafe", false));

            // Adding networks does not make any of them current; only selecting one does.
            Assert.Null(wifi.Manager.GetCurrentNetwork());
            wifi.Manager.SelectNetwork(home);

            // The current network is the same instance that was selected.
            Assert.Same(home, wifi.Manager.GetCurrentNetwork());
        }

        [Fact]
        public async Task HotspotModeIsSwitchedOnAndOff()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            var wifi = await WifiDevice.Start();
            var changes = new System.Collections.Generic.List<WifiMode>();
            wifi.Manager.ModeChangingEvent += (_, mode) => changes.Add(mode);

            await wifi.Manager.SetMode(WifiMode.Hotspot);
            // A fresh start while in hotspot mode reads the mode back, so the mode must persist.
            var inHotspot = await WifiDevice.Start();
            await wifi.Manager.SetMode(WifiMode.Station);

            Assert.Equal(WifiMode.Hotspot, inHotspot.Manager.Mode);
            Assert.Equal(WifiMode.Station, (await WifiDevice.Start()).Manager.Mode);
            // The event fires once per switch, in order.
            Assert.Equal(new[] { WifiMode.Hotspot, WifiMode.Station }, changes);
        }

        [Fact]
        public async Task StaticIpVlanAndProxySettingsAreWrittenAndReadBack()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            var wifi = await WifiDevice.Start();
            var ip = IpSettingsConfig.StaticIpSettings(new StaticIpConfig(IPAddress.Parse("127.0.0.20"), new Netmask("255.0.0.0"),
                IPAddress.Parse("127.0.0.1"), IPAddress.Parse("127.0.0.1"), IPAddress.Parse("127.0.0.2")));
            var vlan = new VlanConfig(true, 5);
            var proxy = new ProxyConfig(new RelativeUri("127.0.0.1"), new Port(3128), ProxyScheme.Http, new ProxyCredentials("user", "secret"));
            ProxyConfig announced = null;
            wifi.Manager.ProxySettingsChangedEvent += (_, p) => announced = p;

            wifi.Manager.SaveNetworkSettings(ip, vlan);
            wifi.Manager.SaveProxySettings(proxy);
            var restarted = await WifiDevice.Start();

            Assert.Equal(ip, restarted.Manager.IpSettings);
            Assert.Equal(vlan, restarted.Manager.VlanSettings);
            // Compared field by field so the credentials are checked too.
            Assert.Equal((proxy.Address, proxy.Port, proxy.Scheme, "user", "secret"),
                (restarted.Manager.ProxySettings.Address, restarted.Manager.ProxySettings.Port, restarted.Manager.ProxySettings.Scheme,
                 restarted.Manager.ProxySettings.Credentials.Username, restarted.Manager.ProxySettings.Credentials.Password));
            Assert.Same(proxy, announced);
        }

        [Fact]
        public async Task DeleteWifiLogServiceRemovesTheNetserverDebugLogs()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            // syslog must survive, which shows only the netserver debug logs are deleted.
            foreach (var name in new[] { "netserver.debug_1", "netserver.debug_2", "syslog" })
            {
                File.WriteAllText(Path.Combine("/var/log", name), "log");
            }
            // With a one-hour interval, only a run soon after Start can finish within the 5 s poll
            // below.
            var service = new DeleteWifiLogService(new FileSystem(), TimeSpan.FromHours(1));

            await service.Initialize();
            await service.Start();
            for (int i = 0; i < 100 && Directory.GetFiles("/var/log", "netserver.debug_*").Length > 0; i++)
            {
                await Task.Delay(50);
            }
            service.Stop();

            Assert.Equal(new[] { "syslog" }, Directory.GetFiles("/var/log").Select(Path.GetFileName));
        }
    }
}
