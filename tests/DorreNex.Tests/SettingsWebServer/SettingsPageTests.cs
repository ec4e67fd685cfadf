using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DorreNex.Tests.PlatformService;
using DorreNex.Tests.Wifi;
using Newtonsoft.Json.Linq;
using PelriVel;
using Xunit;

namespace DorreNex.Tests.SettingsWebServer
{
    /// <summary>
    /// The settings page of a running DorreNexApp (a Box), used as its script uses it.
    /// </summary>
    public class SettingsPageTests
    {
        [Fact]
        public async Task PageLogsInWithPinAndLocksOutAfterWrongOnes()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var app = await WebpageApp.Start(isActivated: true);
            using var page = app.Client();

            Assert.Contains("<title>MasterBox</title>", await (await page.Get("/")).Content.ReadAsStringAsync());
            var missing = await page.Get("/no-such-page.html");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Contains("Page not found", await missing.Content.ReadAsStringAsync());

            await page.StartSession();
            Assert.Equal(HttpStatusCode.Unauthorized, (await page.Post("/device-info")).Status);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(0, (int)(await page.Login("0000")).Json["lockTimeout"]);
            }
            Assert.True((int)(await page.Login("0000")).Json["lockTimeout"] > 0);
            // While locked out even the right PIN is refused.
            Assert.True((int)(await page.Login(app.Pin)).Json["lockTimeout"] > 0);
            await Task.Delay(3100);
            Assert.Equal("/mb-index.html", (string)(await page.Login(app.Pin)).Json["redirectUrl"]);

            var info = await page.Post("/device-info");
            Assert.Contains(info.Json["information"], t => (string)t["header"] == "Hardware information");
            Assert.Equal(HttpStatusCode.OK, (await page.Post("/volume", new { volume = 40 })).Status);
            await app.CoreGot(CoreCmdCode.SendPlayerCommand, "volume 120");
            Assert.Equal(40, (int)(await page.Post("/box-settings")).Json["volume"]);
        }

        [Fact]
        public async Task DeviceInfoIsOpenBeforeActivationAndActivationIsRefused()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var platform = await PlatformStandIn.Start();
            using var app = await WebpageApp.Start(isActivated: false, c => c.PlatformServiceSettings.EndPoint = platform.EndPoint);
            using var page = app.Client();

            Assert.Contains("<title>Welcome</title>", await (await page.Get("/")).Content.ReadAsStringAsync());
            await page.StartSession();
            var serialNumber = (await page.Post("/device-sn")).Json;
            Assert.Equal(("BOX000000001", "MasterBox"), ((string)serialNumber["deviceSN"], (string)serialNumber["deviceType"]));
            Assert.False((bool)(await page.Post("/activation-state")).Json["isActivated"]);
            Assert.Equal(HttpStatusCode.OK, (await page.Post("/device-info")).Status);

            Assert.Equal(HttpStatusCode.OK, (await page.Post("/activate", new { Email = "owner@example.com" })).Status);
            Reply result = null;
            for (int i = 0; i < 100 && result?.Json["IsReady"]?.Value<bool>() != true; i++)
            {
                await Task.Delay(200);
                result = await page.Post("/activate-result");
            }
            Assert.Equal("error", (string)result.Json["Status"]);
            Assert.False((bool)(await page.Post("/activation-state")).Json["isActivated"]);
        }

        [Fact]
        public async Task DisplayAndMotorSettingsReachTheCore()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var app = await WebpageApp.Start(isActivated: true);
            using var page = await app.LoggedInPage();

            var brightness = (await page.Send(HttpMethod.Get, "/brightness")).Json;
            Assert.Equal((2, 2), ((int)brightness["levels"], (int)brightness["currentLevel"]));
            Assert.Equal(HttpStatusCode.OK, (await page.Post("/brightness", new { brightness = 1 })).Status);
            await app.CoreGot(CoreCmdCode.SetBrightness, "50");
            Assert.Equal(1, (int)(await page.Send(HttpMethod.Get, "/brightness")).Json["currentLevel"]);

            Assert.Equal(HttpStatusCode.OK, (await page.Send(HttpMethod.Get, "/motor-access")).Status);
            Assert.Equal(HttpStatusCode.OK, (await page.Post("/set-rpm", new { rpm = 750 })).Status);
            await app.CoreGot(CoreCmdCode.SetUserEngineSpeed, "750");
        }

        [Fact]
        public async Task NetworkIsAddedListedAndForgotten()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var app = await WebpageApp.Start(isActivated: true);
            using var page = await app.LoggedInPage();

            var added = await page.Post("/add-network", new { addNetwork = new { NetworkSSID = "Office", Password = "office-pass", Security = "WPA2" } });
            Assert.Equal("success", (string)added.Json["EditNetworkResponse"]["Type"]);
            Assert.Contains("Office", (await page.Post("/ssid-list")).Json["SavedNetworks"].Values<string>());
            Assert.Equal("WPA2", (string)(await page.Post("/network-edit", new { editNetwork = "Office" })).Json["EditScreen"]["Security"]);

            Assert.True((bool)(await page.Post("/network-delete", new { forgetNetwork = "Office" })).Json["success"]);
            Assert.DoesNotContain("Office", (await page.Post("/ssid-list")).Json["SavedNetworks"].Values<string>());
        }

        [Fact]
        public async Task PlayerListsPlaylistsAndSendsCommands()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var app = await WebpageApp.Start(isActivated: true);
            using var page = await app.LoggedInPage();

            var playlists = (await page.Post("/list-playlist")).Json;
            Assert.True((bool)playlists["isBox"]);
            Assert.Empty(playlists["playlists"]);
            Assert.Equal(HttpStatusCode.OK, (await page.Post("/player-command", new { command = "Pause" })).Status);
            await app.CoreGot(CoreCmdCode.SendPlayerCommand, "pause");
            Assert.Equal(HttpStatusCode.BadRequest, (await page.Post("/play-playlist", new { Id = "missing", Index = 0 })).Status);
        }

        [Fact]
        public async Task ScheduleAndTimeAreSavedAndRead()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var app = await WebpageApp.Start(isActivated: true);
            using var page = await app.LoggedInPage();

            Assert.Equal("on", (string)(await page.Post("/power-mode", new { PowerMode = "on" })).Json["powerMode"]);
            var monday = new { id = "mon", timespans = new[] { new { turnOn = new { hours = "08", minutes = "00", midday = "am" }, turnOff = new { hours = "06", minutes = "00", midday = "pm" } } } };
            Assert.Equal(HttpStatusCode.OK, (await page.Post("/schedule", new { week = new[] { monday } })).Status);

            var powerMode = (await page.Send(HttpMethod.Get, "/power-mode")).Json;
            Assert.Equal(("on", "mon"), ((string)powerMode["powerMode"], (string)powerMode["week"][0]["id"]));
            Assert.Equal("06", (string)powerMode["week"][0]["timespans"][0]["turnOff"]["hours"]);
            Assert.StartsWith("2026-01-02", (string)(await page.Send(HttpMethod.Get, "/time")).Json["lastSync"]);
        }

        [Fact]
        public async Task FirmwarePageShowsServiceDeviceAndQueuesTheWrite()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var app = await WebpageApp.Start(isActivated: true);
            using var page = await app.LoggedInPage();

            app.Core.Replies[(int)CoreCmdCode.GetBootloaderStatus] = "0;100";
            var device = (await page.Post("/get-service-device")).Json;
            Assert.Equal(new[] { 650, 750 }, device["rpm"]["rpm"].Values<int>());
            Assert.Equal("Default", (string)device["device"]["deviceStatus"]);

            async Task<(string, string)> Install()
            {
                Assert.Equal(HttpStatusCode.OK, (await page.Post("/install-firmware")).Status);
                for (int i = 0; i < 50 && (string)(device = (await page.Post("/get-service-device")).Json)["device"]["deviceStatus"] is not ("Success" or "Error"); i++)
                {
                    await Task.Delay(200);
                }
                Assert.Equal(HttpStatusCode.OK, (await page.Post("/reset-firmware-status")).Status);
                return ((string)device["device"]["deviceStatus"], (string)device["device"]["statusMessage"]);
            }

            Assert.Equal(("Success", "The firmware is written."), await Install());
            await app.CoreGot(CoreCmdCode.WriteBootloader, "firmware/bootloader.hex;H-R4294967295");
            Assert.Equal(100, (int)device["device"]["updateProgress"]);
            Assert.Equal("Default", (string)(await page.Post("/get-service-device")).Json["device"]["deviceStatus"]);
            // The core's "ERROR : WRITE_BOOTLOADER" is UnknownError.
            app.Core.Replies[(int)CoreCmdCode.GetBootloaderStatus] = "100;100";
            Assert.Equal(("Error", "Unknown error."), await Install());
            // A write the core cancelled is shown as stopped.
            app.Core.Replies[(int)CoreCmdCode.GetBootloaderStatus] = ((int)BootloaderStatus.Cancelled) + ";40";
            Assert.Equal(("Error", "The firmware writing is cancelled."), await Install());
        }

        [Fact]
        public async Task ResetErasesContentAndResetsTheDevice()
        {
            if (PrivateView.RunTestInside(GetType())) return;
            using var app = await WebpageApp.Start(isActivated: true);
            using var page = await app.LoggedInPage();

            Assert.Equal(HttpStatusCode.OK, (await page.Post("/reset-content")).Status);
            Assert.Equal(HttpStatusCode.OK, (await page.Post("/reset-device")).Status);
            await app.CoreGot(CoreCmdCode.SetOperationMode, ((int)DeviceMode.Registration).ToString());
        }
    }
}
