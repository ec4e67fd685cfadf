using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DorreNex.Tests.DorreNex;
using DorreNex.Tests.Wifi;
using Newtonsoft.Json.Linq;
using PelriVel;
using PelriVel.SingleApp;
using PelriVel.Wifi;
using Xunit;

namespace DorreNex.Tests.SingleApp
{
    /// <summary>
    /// The app API of the running DorreNexApp, with SingleAppClient's AppClient playing the mobile app.
    /// </summary>
    public class AppApiTests
    {
        [Fact]
        public async Task PublicInfoNeedsNoTokenAndAWrongTokenIsRefused()
        {
            if (PrivateView.RunTestInside(typeof(AppApiTests)))
            {
                return;
            }

            using var device = await App.Start("device-1");
            using var http = new HttpClient();
            // A plain HttpClient with no token: this route must answer without one.
            var info = JObject.Parse(await http.GetStringAsync(device.Config.AppServiceSettings.EndPoint + "DevicePublicInfo"));
            // A wrong token on a protected route is refused with 401.
            var refused = await device.Client("wrong").GetMedia();

            // The public name is the serial number, and the device is not yet activated.
            Assert.Equal(("device-1", "BOX000000001", false), ((string)info["deviceId"], (string)info["name"], (bool)info["isActivated"]));
            Assert.Equal(HttpStatusCode.Unauthorized, refused.Status);
        }

        [Fact]
        public async Task UploadedMediaIsListedPutInAPlaylistAndPlayed()
        {
            if (PrivateView.RunTestInside(typeof(AppApiTests)))
            {
                return;
            }

            using var device = await DorreNexDevice.Start();
            // The core must answer these two commands with OK for play and pause to succeed.
            device.Core.Replies[(int)CoreCmdCode.SetAppPlaylist] = "OK";
            device.Core.Replies[(int)CoreCmdCode.SendPlayerCommand] = "OK";
            var client = device.Client();

            // Four bytes go up; the stored file must have the same length.
            var upload = await client.HttpMediaUpload("Clip", "clip-1", new MemoryStream(new byte[] { 1, 2, 3, 4 }));
            var media = await client.GetMedia();
            await client.UploadPlaylist(new SingleAppPlaylist("Evening", "playlist-1", new[] { new SingleAppPlaylistItem("Clip", "clip-1", 2) }));
            var playlists = await client.GetPlaylists();
            var play = await client.PlayPlaylist("playlist-1");
            var pause = await client.ApplyPlayerCmd(SingleAppPlayerCmdCode.Pause);

            Assert.True(upload.IsOk);
            Assert.Equal(("Clip", 4), (media.Value.Single().Name, (int)new FileInfo(device.Program.MediaLibrary.GetMediaItem("clip-1").Path).Length));
            Assert.Equal(("clip-1", 2), (playlists.Value.Single().Items.Single().Id, playlists.Value.Single().Items.Single().Repeats));
            Assert.True(play.IsOk && pause.IsOk);
            // The core gets the playlist under its core name, not the app's id.
            await device.CoreGot(CoreCmdCode.SetAppPlaylist, v => v.Contains(device.Program.MediaLibrary.GetPlaylist("playlist-1").Info.CoreName));
            await device.CoreGot(CoreCmdCode.SendPlayerCommand, v => v.StartsWith("pause;"));
        }

        [Fact]
        public async Task WifiNetworkIsAddedListedAndRemoved()
        {
            if (PrivateView.RunTestInside(typeof(AppApiTests)))
            {
                return;
            }

            using var device = await DorreNexDevice.Start();
            var client = device.Client();

            var added = await client.AddNetwork(new AddNetworkRequest("Office", "office-password", WifiSecurityType.Wpa2, false));
            var known = await client.GetKnownNetworks();
            var removed = await client.RemoveNetwork(new RemoveNetworkRequest("Office"));
            // Once the network is gone, removing it again is a bad request.
            var removedAgain = await client.RemoveNetwork(new RemoveNetworkRequest("Office"));

            Assert.True(added.IsOk);
            Assert.Contains(known.Value, n => n.Ssid == "Office" && n.SecurityType == WifiSecurityType.Wpa2);
            Assert.True(removed.IsOk);
            Assert.Equal(HttpStatusCode.BadRequest, removedAgain.Status);
        }

        [Fact]
        public async Task CoreLogsAreArchivedDownloadedAndDeleted()
        {
            if (PrivateView.RunTestInside(typeof(AppApiTests)))
            {
                return;
            }

            // The platform is down, as for a device the app collects logs from: online, LogService
            // would upload the archives and delete them under the app.
            using var device = await DorreNexDevice.Start(platform => platform.Stop(), editConfig: c => c.Replace("ChunkRecordCount: 1000", "ChunkRecordCount: 2"));
            var client = device.Client();

            // ChunkRecordCount is lowered to 2, so these two records fill one chunk and an archive
            // appears without waiting for 1000.
            await device.Core.Send("log", (int)CoreCmdCode.FailLog, "FAIL_LOG", "first");
            await device.Core.Send("log", (int)CoreCmdCode.FailLog, "FAIL_LOG", "second");
            var identifiers = await client.GetLogArchiveIdentifiers();
            // Polls every 100 ms up to 50 times (about 5 s) for the archive.
            for (int i = 0; i < 50 && identifiers.Value.Count == 0; i++)
            {
                await Task.Delay(100);
                identifiers = await client.GetLogArchiveIdentifiers();
            }
            var archive = await client.GetLogArchive(identifiers.Value[0]);
            var records = LogUtils.ParseObjectFromGZipArchive<JObject>(new MemoryStream(archive.Value))["records"];
            var deleted = await client.DeleteLogArchives(identifiers.Value);

            Assert.Contains(records, r => (string)r["message"]["value"] == "first");
            // The delete answers with exactly the identifiers it removed.
            Assert.Equal(identifiers.Value, deleted.Value);
            Assert.Empty((await client.GetLogArchiveIdentifiers()).Value);
        }

        [Fact]
        public async Task LicencesCannotBeSetFromTheApp()
        {
            if (PrivateView.RunTestInside(typeof(AppApiTests)))
            {
                return;
            }

            using var device = await DorreNexDevice.Start();

            // The app is refused with 403, and nothing reaches the core.
            var response = await device.Client().SetLicense(new SetLicenseRequest(new Dictionary<LicenseType, int> { [LicenseType.Time] = -1 }));

            Assert.Equal(HttpStatusCode.Forbidden, response.Status);
            Assert.DoesNotContain(device.Core.Received, m => (int)m["code"] == (int)CoreCmdCode.SetLicenses);
        }

        [Fact]
        public async Task PinCodeIsTheDevicesWebpageCode()
        {
            if (PrivateView.RunTestInside(typeof(AppApiTests)))
            {
                return;
            }

            // The code is written into the local config before start; the app's PIN call must
            // return it unchanged.
            using var device = await DorreNexDevice.Start(prepareFolder: () => App.WriteLocalConfig(c => c.WebpageCode = "4821"));

            var pin = await device.Client().GetPinCode();

            Assert.Equal("4821", pin.Value.PinCode);
        }
    }
}
