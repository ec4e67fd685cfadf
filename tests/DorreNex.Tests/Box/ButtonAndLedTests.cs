using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Box;
using Newtonsoft.Json.Linq;
using PelriVel;
using PelriVel.Box;
using PelriVel.Platform;
using PelriVel.Wifi;
using TcpEx;
using Xunit;

namespace DorreNex.Tests.Box
{
    public class ButtonAndLedTests
    {
        private static string TempFile(string content)
        {
            string path = Path.Combine(Path.GetTempPath(), "corebox-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Replaces the file whole, as the button driver does, so the watcher never reads it half
        /// written.
        /// </summary>
        private static void SetButton(string path, string content) => File.Move(TempFile(content), path, true);

        private static async Task Until(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(50);
            }
        }

        private volatile bool _pressSeen;

        private ResetButtonWatcher ButtonHandler(string buttonFile, ILedService ledService, IIrControlClient irClient, IDeviceResetHandler resetHandler)
        {
            var fileWatcher = new LinuxFileWatcher(new FileSystem(), buttonFile,
                new LinuxFileWatcherConfig(TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(10), TimeSpan.FromSeconds(1)));
            var buttonWatcher = new ResetButtonWatcher(new FileSystem(), fileWatcher);
            new ResetButtonHandler(buttonWatcher, ledService, irClient, resetHandler);
            // Subscribed after the button watcher, so it has taken the press when this is set.
            fileWatcher.Changed += (_, _) => _pressSeen |= File.ReadAllText(buttonFile).Trim() == "0";
            return buttonWatcher;
        }

        /// <summary>
        /// Presses the button and waits until the watcher has read the press, however late its
        /// polling runs on a busy machine.
        /// </summary>
        private async Task Press(string buttonFile)
        {
            SetButton(buttonFile, "0");
            await Until(() => _pressSeen);
        }

        [Fact]
        public async Task ShortPressStartsIrPairingWithThePeerAndItsReplyEndsIt()
        {
            var irPeer = new TcpListener(IPAddress.Loopback, 0);
            irPeer.Start();
            var irClient = new IrControlClient(new TcpClientEx<byte[]>(new JsonMessageProcessor(), new TcpClientConfig(1024, true, true)),
                new IrClientConfig("127.0.0.1", ((IPEndPoint)irPeer.LocalEndpoint).Port, TimeSpan.FromSeconds(2)));
            var ledService = Stub<ILedService>.Create(out var led);
            var resetHandler = Stub<IDeviceResetHandler>.Create(out var reset);
            string button = TempFile("1");
            using var buttonWatcher = ButtonHandler(button, ledService, irClient, resetHandler);

            await Press(button);
            await Task.Delay(300);
            SetButton(button, "1");
            using TcpClient peer = await irPeer.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            JObject request = JObject.Parse(await new StreamReader(peer.GetStream()).ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(5)));
            await Until(() => !led.Calls.IsEmpty);
            await peer.GetStream().WriteAsync(Encoding.UTF8.GetBytes("{\"status\":\"paired\"}"));
            await Until(() => led.Calls.Any(c => c.Name == "StopIrControlPairingMode"));
            irPeer.Stop();

            Assert.Equal(("add_remote", 60), ((string)request["command"], (int)request["timeout"]));
            Assert.Equal(new[] { "StartIrControlPairingMode", "StopIrControlPairingMode" }, led.Calls.Select(c => c.Name));
            Assert.Empty(reset.Calls);
        }

        [Fact]
        public async Task HoldOfSixSecondsResetsTheDevice()
        {
            var ledService = Stub<ILedService>.Create(out var led);
            var resetHandler = Stub<IDeviceResetHandler>.Create(out var reset);
            var irClient = Stub<IIrControlClient>.Create(out var ir);
            string button = TempFile("1");
            using var buttonWatcher = ButtonHandler(button, ledService, irClient, resetHandler);

            await Press(button);
            await Task.Delay(TimeSpan.FromSeconds(6));
            SetButton(button, "1");
            await Until(() => !reset.Calls.IsEmpty);
            // The released state read again, as "echo 1" writes it, is not a second release.
            SetButton(button, "1\n");
            await Task.Delay(500);

            Assert.Equal(new[] { "ResetDevice" }, reset.Calls.Select(c => c.Name));
            Assert.DoesNotContain(ir.Calls, c => c.Name == "StartIrControlPairingMode");
        }

        [Fact]
        public async Task LedsShowNetworkStateAndIrPairing()
        {
            Led NewLed() => new Led(TempFile("0"), TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            var service = new LedService(NewLed(), NewLed(), NewLed(), NewLed(),
                Stub<IWifiManager>.Create(("get_Mode", _ => WifiMode.Station)),
                Stub<IWallManager>.Create(),
                Stub<IPlatformService>.Create(),
                Stub<IDeviceModeManager>.Create(),
                Stub<IConnectionStateService>.Create(("get_CachedConnectionState", _ => NetworkConnectionState.NoPlatform)),
                new LedServiceConfig { IterationInterval = TimeSpan.FromMilliseconds(100) });

            await service.Initialize();
            await service.Start();
            await Until(() => service.PlatformLed.Mode == LedMode.On);
            await Until(() => File.ReadAllText(service.PlatformLed.Filename) == "1");
            string[] networkFiles = { File.ReadAllText(service.InternetLed.Filename), File.ReadAllText(service.PlatformLed.Filename) };
            service.StartIrControlPairingMode();
            await Until(() => service.ErrorLed.Mode == LedMode.Pulse);
            service.Stop();

            Assert.Equal(new[] { "0", "1" }, networkFiles);
            Assert.Equal((LedState.IrControlPairing, LedMode.Off, LedMode.Off), (service.LedState, service.PlatformLed.Mode, service.HotspotLed.Mode));
        }
    }
}
