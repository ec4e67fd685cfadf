using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Box;
using DorreNex.Tests.CoreService;
using PelriVel;
using PelriVel.Box;
using PelriVel.Wifi;
using Xunit;

namespace DorreNex.Tests.Box
{
    public class WallTests
    {
        /// <summary>
        /// This builds a wall of two devices: A carries the given PIC error and B has none.
        /// </summary>
        private static string WallJson(int picError) =>
            "{\"Name\":\"wall\",\"Width\":2,\"Height\":1,\"DeviceStatus\":[" +
            $"{{\"Name\":\"A\",\"Status\":15,\"VersionPIC\":\"1\",\"ErrEragon\":[],\"ErrPIC\":[{picError}]}}," +
            "{\"Name\":\"B\",\"Status\":15,\"VersionPIC\":\"1\",\"ErrEragon\":[],\"ErrPIC\":[]}]}";

        [Fact]
        public async Task WallManagerPollsWallStatusAndLogsAnEmergencyStopOnce()
        {
            using var link = await CoreLink.Start();
            link.Core.Replies[(int)CoreCmdCode.GetAlarmStatus] = "True";
            // The first status has no errors, so starting logs nothing.
            link.Core.Replies[(int)CoreCmdCode.GetWallStatus] = "{\"Name\":\"wall\",\"Width\":2,\"Height\":1,\"DeviceStatus\":[{\"Name\":\"A\",\"Status\":15},{\"Name\":\"B\",\"Status\":15}]}";
            var logs = new ConcurrentQueue<CoreMessage>();
            var logManager = Stub<ILogManager>.Create(("Add", a => { if (a[0] is CoreMessage m) logs.Enqueue(m); return null; }));
            var manager = new WallManager(link.Service, logManager, new WallManagerConfig(DeviceType.Box, TimeSpan.FromMilliseconds(100)));

            await manager.Initialize();
            await manager.Start();
            // After start, the status changes so that A reports the alarm error.
            link.Core.Replies[(int)CoreCmdCode.GetWallStatus] = WallJson((int)CorePicStatusCode.AlarmError);
            for (int i = 0; i < 100 && logs.IsEmpty; i++)
            {
                await Task.Delay(50);
            }
            // The extra 300 ms allows several 100 ms polls, so a repeated log would show up.
            await Task.Delay(300);
            manager.Stop();

            // The error persists across polls but is logged once, and only for A.
            CoreMessage log = Assert.Single(logs);
            Assert.Equal(CoreCmdCode.ErrorAlarmStop, log.Code);
            Assert.Contains("\"A\"", log.Value);
            Assert.DoesNotContain("\"B\"", log.Value);
            Assert.True(manager.CachedEmergencyStopActivated);
        }

        [Fact]
        public async Task BootloaderManagerQueuesAndFlashesADevice()
        {
            using var link = await CoreLink.Start();
            link.Core.Replies[(int)CoreCmdCode.WriteBootloader] = "OK";
            link.Core.Replies[(int)CoreCmdCode.GetBootloaderStatus] = "0;100";
            var manager = new BootloaderManager(link.Service, null, new BootloaderManagerConfig { BootloaderFilePath = "/fw/pic.hex", BootloaderPackageName = "pic-bootloader" });
            // A cancel while the queue waits idle does not stop the writes asked for after it.
            await Task.Delay(100);
            manager.Cancel();

            manager.WriteBootloader(manager.BootloaderFilePath, new[] { "A" });
            for (int i = 0; i < 100 && !manager.Results.ContainsKey("A"); i++)
            {
                await Task.Delay(50);
            }

            // The value is the bootloader file path and the device name, joined by ";".
            Assert.Equal("/fw/pic.hex;A", (string)(await link.Core.WaitFor(CoreCmdCode.WriteBootloader))["value"]);
            // Progress is rounded because it is a double.
            Assert.Equal((BootloaderStatus.Ok, 1.0), (manager.Results["A"].Status, Math.Round(manager.Results["A"].Progress, 2)));
        }

        [Fact]
        public async Task BoxWallActivatorSendsHotspotToCoreAndRestoresWifiMode()
        {
            using var link = await CoreLink.Start();
            link.Core.Replies[(int)CoreCmdCode.WallActivateBox] = "OK";
            var hotspot = Stub<INetworkConfig>.Create(("get_Ssid", _ => "box-hotspot"), ("get_Password", _ => "secret123"));
            var modes = new ConcurrentQueue<WifiMode>();
            var wifi = Stub<IWifiManager>.Create(
                ("get_Mode", _ => WifiMode.Station),
                ("GetCurrentNetwork", _ => hotspot),
                ("SetMode", a => { modes.Enqueue((WifiMode)a[0]); return Task.CompletedTask; }));
            var activator = new BoxWallActivator(wifi, link.Service, new BoxWallActivatorConfig(TimeSpan.FromMilliseconds(100)));

            await activator.ActivateWall("user@example.com");

            string value = (string)(await link.Core.WaitFor(CoreCmdCode.WallActivateBox))["value"];
            Assert.All(new[] { "user@example.com", "box-hotspot", "secret123" }, s => Assert.Contains(s, value));
            // The wifi is switched to the hotspot for activation and then back to the mode it had
            // before, Station.
            Assert.Equal(new[] { WifiMode.Hotspot, WifiMode.Station }, modes);
        }

        [Fact]
        public async Task DeviceWallActivatorActivatesThroughKnownNetworkAndRestoresWifiConfig()
        {
            var activation = new ActivationResponse(ActivationResult.Ok, "");
            var deviceActivator = Stub<IDeviceActivator>.Create(("ActivateDevice", _ => Task.FromResult(activation)));
            var known = Stub<INetworkConfig>.Create(("get_Ssid", _ => "home"));
            // The only saved network is "home". The activator has to use it and not add the
            // hotspot from the activation config.
            var wifiConfig = Stub<IWifiConfig>.Create(("get_NetworkConfigs", _ => new[] { known }));
            var wifi = Stub<IWifiManager>.Create(out var wifiCalls, ("get_Config", _ => wifiConfig));
            var activator = new DeviceWallActivator(deviceActivator, wifi, Stub<IMediaPlayer>.Create(), Stub<IDeviceInfoProvider>.Create(),
                Stub<IReadOnlyDorreNexLocalConfig>.Create(), "/tmp/wifi-backup");

            ActivationResponse result = await activator.Activate(new WallActivationConfig("user@example.com", "box-hotspot", "secret123"));

            Assert.Same(activation, result);
            // The wifi config is backed up before activation and recovered after it, in that
            // order.
            Assert.Equal(new[] { "BackupConfig", "RecoverConfig" }, wifiCalls.Calls.Select(c => c.Name).Where(n => n is "BackupConfig" or "RecoverConfig"));
            Assert.DoesNotContain(wifiCalls.Calls, c => c.Name == "AddNetwork");
        }
    }
}
