using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DorreNex.Tests.Wifi;
using HttpClientWrapper;
using PelriVel;
using PelriVel.Wifi;
using Xunit;

namespace DorreNex.Tests.DorreNex
{
    /// <summary>
    /// One job of the composed program a test, each in its own private view.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Lists the packages installed in the private view, as "name version".
        /// </summary>
        private static string InstalledPackages => Path.Combine(PrivateView.StateFolder, "installed-packages");

        /// <summary>
        /// A Debian package as the platform offers it, named name_version.deb.
        /// </summary>
        private static string BuildPackage(string name, string version)
        {
            // The package tree goes under "p" and the built .deb beside it.
            var folder = Directory.CreateTempSubdirectory("package-").FullName;
            Directory.CreateDirectory(Path.Combine(folder, "p", "DEBIAN"));
            File.WriteAllText(Path.Combine(folder, "p", "DEBIAN", "control"),
                $"Package: {name}\nVersion: {version}\nArchitecture: all\nMaintainer: test\nDescription: test package\n");
            var path = Path.Combine(folder, $"{name}_{version}.deb");
            // Needs dpkg-deb on the path; the build is waited for before the path is returned.
            using var build = Process.Start("dpkg-deb", $"--build {Path.Combine(folder, "p")} {path}");
            build.WaitForExit();
            return path;
        }

        [Fact]
        public async Task ActivationRefusedByThePlatformIsShownAsActivationError()
        {
            // The rest of the test runs only where RunTestInside returns false.
            if (PrivateView.RunTestInside(GetType())) return;
            using var device = await DorreNexDevice.Start();

            // PlatformStandIn refuses the activation.
            var response = await device.Program.DeviceActivator.ActivateDevice("owner@example.com", TimeSpan.FromSeconds(5));

            Assert.NotEqual(ActivationResult.Ok, response.Result);
            // The refusal reaches the core as an UnknownError media code whose value is the
            // activation error's code.
            Assert.True(await DorreNexDevice.Until(() => device.Core.Received.Any(m =>
                (int)m["code"] == (int)CoreServiceMediaType.UnknownError && (string)m["value"] == ErrorMediaKind.Activation.Code.ToString())));
            Assert.Equal(DeviceActivationStatus.Error, device.Program.DeviceInfoProvider.GetActivationStatus());
        }

        [Fact]
        public async Task PackageUpdateIsDownloadedInstalledAndTheServiceRestarted()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            var package = BuildPackage("welneren-crm", "6.0.1");
            using var device = await DorreNexDevice.Start(
                platform => File.Copy(package, platform.PathOf("packages/welneren-crm_6.0.1.deb")),
                editConfig: config => config.Replace("\n  UpdateInterval: \"00:10:00\"", "\n  UpdateInterval: \"00:00:01\""));

            Assert.True(await DorreNexDevice.Until(() => File.Exists(InstalledPackages), 60));
            Assert.Equal("welneren-crm 6.0.1", File.ReadAllText(InstalledPackages).Trim());
            var unit = Path.Combine(PrivateView.StateFolder, "units", "welneren-crm");
            // The restarted service's unit file reads "active".
            Assert.True(await DorreNexDevice.Until(() => File.Exists(unit) && File.ReadAllText(unit).Trim() == "active"));
        }

        [Fact]
        public async Task InterruptedInstallationAndUpdateFlagsAreHandledOnRestart()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            var package = BuildPackage("welneren-player", "2.0");
            using var device = await DorreNexDevice.Start(prepareFolder: () =>
            {
                // The flag holds an installer command as an interrupted installation leaves it;
                // the asserts expect the program to finish that installation and delete the flag.
                File.WriteAllText(PackageInstaller.FlagFilename, $"/usr/share/welneren/updater/net-updater -i \"{package}\"");
                // An update flag and an old log folder, both expected gone once startup handles
                // them.
                File.WriteAllText("crm-updated-flag", "");
                Directory.CreateDirectory("data/crm4-logs");
            });

            Assert.True(await DorreNexDevice.Until(() => !File.Exists(PackageInstaller.FlagFilename)));
            Assert.Equal("welneren-player 2.0", File.ReadAllText(InstalledPackages).Trim());
            Assert.False(File.Exists("crm-updated-flag"));
            Assert.False(Directory.Exists("data/crm4-logs"));
        }

        [Fact]
        public async Task PlaylistMediaIsDownloadedIntoTheLibrary()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            var media = Encoding.UTF8.GetBytes("media bytes of the platform playlist");
            // The playlist's hash and size are those of these bytes, so the download checks pass.
            var hash = Utilities.GetHexHash(Utilities.ComputeMd5Hash(media));
            using var device = await DorreNexDevice.Start(platform =>
            {
                File.WriteAllBytes(platform.PathOf("media/m1"), media);
                File.WriteAllText(platform.PathOf("playlist.json"),
                    $"{{\"message\":[{{\"campaignId\":\"c1\",\"mediaId\":\"m1\",\"repeats\":1,\"media\":{{\"name\":\"one.mp4\",\"hash\":\"{hash}\",\"size\":{media.Length}}}}}]}}");
            });

            Assert.True(await DorreNexDevice.Until(() => device.Program.MediaLibrary.GetMediaItem("m1")?.Exists == true));
            Assert.Equal(media, File.ReadAllBytes(device.Program.MediaLibrary.GetMediaItem("m1").Path));
        }

        [Fact]
        public async Task CacheServiceDropsOnlyItemsPastTheirTimeout()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var device = await DorreNexDevice.Start(prepareFolder: () =>
            {
                Directory.CreateDirectory("cache/download-cache");
                File.WriteAllText("cache/download-cache/old_0.chunk", "old");
                // Eight days old, past the cache timeout; the new chunk keeps its current write
                // time.
                File.SetLastWriteTimeUtc("cache/download-cache/old_0.chunk", DateTime.UtcNow.AddDays(-8));
                File.WriteAllText("cache/download-cache/new_0.chunk", "new");
            });

            Assert.True(await DorreNexDevice.Until(() => !File.Exists("cache/download-cache/old_0.chunk")));
            Assert.True(File.Exists("cache/download-cache/new_0.chunk"));
        }

        [Fact]
        public async Task DbBackupServiceWritesTheMediaDatabaseSnapshot()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var device = await DorreNexDevice.Start();

            Assert.True(await DorreNexDevice.Until(() => File.Exists("temp-media-info.db")));
        }

        [Fact]
        public async Task LastPlatformRequestIsKeptAcrossARestart()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            var time = new DateTimeOffset(2024, 5, 1, 12, 0, 0, TimeSpan.Zero);
            // The saved Time is the same instant as time, so the loaded request must equal it.
            using var device = await DorreNexDevice.Start(prepareFolder: () => File.WriteAllText(
                PlatformRequestInfoService.LastPlatformRequestInfoFilename, "{\"NetworkSsid\":\"home\",\"Time\":\"2024-05-01T12:00:00+00:00\"}"));

            Assert.Equal(new PelriVel.Platform.PlatformRequestInfo("home", time), device.Program.PlatformRequestInfoService.LastSuccessfulRequest);
        }

        [Fact]
        public async Task FpgaErrorOfTheCoreFetchesAndInstallsTheFirmware()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            var package = BuildPackage("welneren-fpga", "1.1");
            using var device = await DorreNexDevice.Start(platform => File.Copy(package, platform.PathOf("fpga/welneren-fpga_1.1.deb")));

            // No value: the error code alone starts the firmware fetch.
            await device.Core.Send("error", (int)CoreCmdCode.ErrorFirmwareUpdate, "ERROR_UPDATE_FPGA", "");

            Assert.True(await DorreNexDevice.Until(() => File.Exists(InstalledPackages), 60));
            Assert.Equal("welneren-fpga 1.1", File.ReadAllText(InstalledPackages).Trim());
        }

        [Fact]
        public async Task ProxySetForTheNetworkCarriesTheProgramsRequests()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var device = await DorreNexDevice.Start();
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();

            // The proxy points at a local listener that takes one connection and answers 200.
            device.Program.WifiManager.SaveProxySettings(new ProxyConfig(new RelativeUri("127.0.0.1"),
                new Port(((IPEndPoint)proxy.LocalEndpoint).Port), ProxyScheme.Http, null));
            // platform.example is never resolved; the request only reaches the proxy.
            var request = HttpClientManager.GetClient(null).GetAsync("http://platform.example/ping", TimeSpan.FromSeconds(10));
            using var client = await proxy.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10));
            var stream = client.GetStream();
            // Only the request line is read; through a proxy it carries the absolute URI.
            var requestLine = new StreamReader(stream).ReadLine();
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n"));

            Assert.Equal("GET http://platform.example/ping HTTP/1.1", requestLine);
            Assert.Equal(HttpStatusCode.OK, (await request).StatusCode);
        }

        [Fact]
        public async Task DeviceTimerGoesOnFromTheSavedUptime()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var device = await DorreNexDevice.Start(prepareFolder: () =>
            {
                Directory.CreateDirectory("data");
                // 3600 s of saved uptime, so the timer resumes at MinValue plus one hour.
                File.WriteAllText("data/tick-count", "3600");
            });

            Assert.Equal(DateTimeOffset.MinValue.AddHours(1), device.Program.Timer.CurrentTime);
        }

        [Fact]
        public async Task DeviceInfoTellsTheSerialAndTheActivation()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var device = await DorreNexDevice.Start();

            var info = device.Program.DeviceInfoProvider.GetDeviceInfo();

            // Read from the shipped serial-number file.
            Assert.Equal("BOX000000001", info.SerialNumber);
            // The core answers GET_ACTIVATION with "false".
            Assert.Equal(DeviceActivationStatus.Error, info.ActivationInfo.Status);
            Assert.Equal(0, info.MediaCount);
        }

        [Fact]
        public async Task PlatformModeCommandIsCarriedOutOnce()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var device = await DorreNexDevice.Start(platform => File.WriteAllText(platform.PathOf("settings.json"),
                "{\"deviceId\":\"device-1\",\"commands\":{\"mode\":{\"timestamp\":100,\"data\":{\"mode\":\"Player\"}}}}"));

            Assert.True(await DorreNexDevice.Until(() => File.Exists("local-config.yaml") && File.ReadAllText("local-config.yaml").Contains("ModeCmdTime: 100")));
            var modeCommands = device.Core.Received.Where(m => (int)m["code"] == (int)CoreCmdCode.SetOperationMode).ToList();
            Assert.Equal(((int)DeviceMode.Player).ToString(), (string)Assert.Single(modeCommands)["value"]);
        }

        [Fact]
        public async Task OnlineLogsHoldTheServiceLogAndTheCoreMessages()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var device = await DorreNexDevice.Start();
            // One second back so the marker logged next lies after start.
            var start = DateTimeOffset.UtcNow.AddSeconds(-1);

            Logger.Info("online log marker");
            await device.Core.Send("log", (int)CoreCmdCode.PlaylistUpdate, "PLAYLIST_UPDATE", "p1");

            Assert.Contains(device.Program.OnlineLogCollector.GetCrmLogs(start), r => r.Message == "online log marker");
            // Core messages come over the socket and are waited for; the CRM log holds the marker
            // at once.
            Assert.True(await DorreNexDevice.Until(() => device.Program.OnlineLogCollector.GetCoreLogs(start).Any(m => m.Code == CoreCmdCode.PlaylistUpdate)));
        }

        [Fact]
        public async Task SshTunnelCommandGivesThePlatformANewPublicKey()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var device = await DorreNexDevice.Start(platform => File.WriteAllText(platform.PathOf("settings.json"),
                "{\"deviceId\":\"device-1\",\"commands\":{\"sshTunnel\":{\"timestamp\":5}}}"));
            var uploaded = device.Platform.PathOf("uploads/ssh-public-key");

            Assert.True(await DorreNexDevice.Until(() => File.Exists(uploaded) && new FileInfo(uploaded).Length > 0));
            // The upload must hold the public key the program wrote.
            Assert.Contains(File.ReadAllText("data/ssh/tunnel-key.pub").Trim(), File.ReadAllText(uploaded));
        }
    }
}
