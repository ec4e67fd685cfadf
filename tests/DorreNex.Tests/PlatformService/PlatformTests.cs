using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using DorreNex.Tests.Box;
using Downloader;
using PelriVel;
using PelriVel.Box;
using PelriVel.CustomCms;
using PelriVel.Downloader;
using PelriVel.Platform;
using PelriVel.Wifi;
using PlatformService;
using Xunit;

namespace DorreNex.Tests.PlatformService
{
    public class PlatformTests
    {
        [Fact]
        public async Task ActivationIsRefusedWithItsError()
        {
            using var standIn = await PlatformStandIn.Start();
            using var platform = new PlatformClient(standIn.EndPoint);

            var response = await platform.Service.ActivateDevice("owner@example.com");

            // A refusal still counts as reaching the platform, but it does not set
            // LastSuccessfulResponseTime.
            Assert.Equal(HttpStatusCode.Forbidden, response.Status);
            Assert.Contains("refused", response.Value.ErrorMessage);
            Assert.True(platform.Service.LastResponseInfo.PlatformAccessible);
            Assert.Null(platform.Service.LastSuccessfulResponseTime);
        }

        [Fact]
        public async Task SettingsRefreshFetchesPinAndAppTokenButNoLicence()
        {
            using var standIn = await PlatformStandIn.Start();
            // The settings hold ids and empty feature sections, but no licences.
            File.WriteAllText(standIn.PathOf("settings.json"),
                "{\"deviceId\":\"device-1\",\"clientId\":\"client-1\",\"commands\":{},\"features\":{\"time\":{},\"sync\":{},\"demo\":{}}}");
            using var platform = new PlatformClient(standIn.EndPoint);
            var localConfig = new LocalConfig { Email = "owner@example.com" };
            var licenses = new ConcurrentQueue<object[]>();
            // Stub members are named as compiled, so a property getter is "get_" plus its name.
            // The "out" stub records its calls for the checks below.
            var updater = new PlatformInfoUpdater(
                Stub<IConnectionStateService>.Create(("get_CachedConnectionState", _ => NetworkConnectionState.Ok)),
                Stub<ICoreService>.Create(out var core),
                Stub<ILicenseManager>.Create(("SetLicenses", a => { licenses.Enqueue(a); return Task.FromResult(CoreCmdResult.Ok); })),
                platform.Service,
                Stub<IDeviceInfoProvider>.Create(("GetActivationStatus", _ => DeviceActivationStatus.Ok)),
                new PlatformSettingsParser(),
                Stub<ILocalConfigProvider>.Create(("get_Config", _ => localConfig)),
                new PlatformInfoUpdaterConfig(TimeSpan.FromMilliseconds(10), 0));

            Assert.True(await updater.UpdatePinCode(true));
            Assert.True(await updater.UpdateAppToken(true));
            // The stand-in refuses activation, so the whole update reports false; the settings
            // part still runs.
            Assert.False(await updater.UpdatePlatformInfo());

            Assert.Matches("^[0-9]{6}$", localConfig.WebpageCode);
            Assert.False(string.IsNullOrEmpty(localConfig.AppToken));
            Assert.Equal("device-1", localConfig.DeviceId);
            Assert.Contains(core.Calls, c => c.Name == "SetClientId" && (string)c.Args[0] == "client-1");
            // SetLicenses is called once. Every argument after the first is an expired licence,
            // because the settings grant none.
            var set = Assert.Single(licenses);
            Assert.All(set.Skip(1), l => Assert.Equal(DeviceLicense.ExpiredLicense, l));
        }

        [Fact]
        public async Task PlaylistSyncDownloadsNewMediaAndDropsTheOld()
        {
            using var standIn = await PlatformStandIn.Start();
            // With 1 MiB chunks, 2,500,000 bytes span 3 chunks and 1,200,000 bytes span 2.
            var fresh = RandomNumberGenerator.GetBytes(2_500_000);
            var changed = RandomNumberGenerator.GetBytes(1_200_000);
            File.WriteAllBytes(standIn.PathOf("media/m-fresh"), fresh);
            File.WriteAllBytes(standIn.PathOf("media/m-changed"), changed);
            // Hashes are lowercase hex MD5 of the served bytes. m-changed already exists in the
            // library with another hash, so it is downloaded again and the old item deleted.
            // m-fresh is new.
            File.WriteAllText(standIn.PathOf("playlist.json"), "{\"message\":[" +
                $"{{\"campaignId\":\"c1\",\"mediaId\":\"m-fresh\",\"repeats\":1,\"media\":{{\"name\":\"fresh.mp4\",\"hash\":\"{Md5(fresh)}\",\"size\":{fresh.Length}}}}}," +
                $"{{\"campaignId\":\"c1\",\"mediaId\":\"m-changed\",\"repeats\":2,\"media\":{{\"name\":\"changed.mp4\",\"hash\":\"{Md5(changed)}\",\"size\":{changed.Length}}}}}]}}");
            using var platform = new PlatformClient(standIn.EndPoint);
            var mediaFolder = Path.Combine(platform.Folder, "media");
            var oldItem = Stub<IMediaItem>.Create(("get_Exists", _ => true), ("get_Hash", _ => "old-hash"));
            var added = new ConcurrentQueue<AddMediaItemArgs>();
            // Files land under the media folder in "crm", the folder given to PlaylistParser, as
            // <id>.mp4.
            var library = Stub<IMediaLibrary>.Create(out var libraryCalls,
                ("GetMediaItem", a => (string)a[0] == "m-changed" ? oldItem : null),
                ("GetMediaItemPath", a => Path.Combine(mediaFolder, (string)a[0])),
                ("GetPlayingEntity", _ => Task.FromResult(new PlayingEntity(default, "", MediaKind.User, ""))),
                ("AddMediaItem", a => { added.Enqueue((AddMediaItemArgs)a[0]); return Task.FromResult<IMediaItem>(null); }));
            var handler = new PlatformPlaylistHandler(Stub<IMediaPlayer>.Create(), library,
                Stub<IMediaLibrarySpaceCleaner>.Create(("CleanUp", _ => Task.FromResult(true))),
                new PlaylistParser("crm"), new DeviceTypeProvider(DeviceType.Box), Stub<IWallManager>.Create());
            var downloader = new MediaDownloader(library, platform.DownloadService);

            var playlist = await platform.Service.GetPlaylist();
            var update = await handler.HandlePlaylist(playlist.Value);
            foreach (var item in update.MediaToDownload)
            {
                Assert.Equal(ResponseResult.Ok, (await downloader.DownloadMedia(item).ResultTask).Result);
            }
            // Items are added to the library after their downloads finish, asynchronously, so this
            // polls up to 100 × 50 ms.
            for (int i = 0; i < 100 && added.Count < 2; i++)
            {
                await Task.Delay(50);
            }

            // The expected order is m-changed then m-fresh, the reverse of playlist.json.
            Assert.Equal(new[] { "m-changed", "m-fresh" }, update.MediaToDownload.Select(m => m.Id));
            var deleted = libraryCalls.Calls.Single(c => c.Name == "Delete" && c.Args[0] is IReadOnlyCollection<IMediaItem>);
            Assert.Same(oldItem, Assert.Single((IReadOnlyCollection<IMediaItem>)deleted.Args[0]));
            Assert.Equal(fresh, File.ReadAllBytes(Path.Combine(mediaFolder, "crm/m-fresh.mp4")));
            Assert.Equal(changed, File.ReadAllBytes(Path.Combine(mediaFolder, "crm/m-changed.mp4")));
            // Sorted, because add order follows download completion.
            Assert.Equal(new[] { "m-changed", "m-fresh" }, added.Select(a => a.Id).OrderBy(id => id));
        }

        [Fact]
        public async Task PackageUpdateIsDownloadedInChunksAndHandedOver()
        {
            // 5000 bytes in 2048-byte chunks is 2048 + 2048 + 904, three chunks.
            using var standIn = await PlatformStandIn.Start(chunkSize: 2048);
            var package = RandomNumberGenerator.GetBytes(5000);
            // The cache is looked up by "welneren-meta", while the handed-over file keeps the full
            // name.
            File.WriteAllBytes(standIn.PathOf("packages/welneren-meta_2.0.deb"), package);
            using var platform = new PlatformClient(standIn.EndPoint);
            var provider = new PackageUpdatesProvider(platform.Service, new LinuxPackageManager(new Terminal()));
            var cache = new PackageCache(new FileSystem(), new CacheConfig { CachePath = Path.Combine(platform.Folder, "packages"), CleanTimeout = TimeSpan.FromDays(1) });
            var downloadFolder = Path.Combine(platform.Folder, "download");
            var downloader = new PackageDownloader(platform.Service, provider, cache, new PackageDownloaderConfig(downloadFolder, TimeSpan.FromHours(1)));

            var updates = await provider.GetPackageUpdates();
            var update = global::PlatformService.Utils.SelectUpdateTask(updates.Value);
            var info = await platform.Service.GetPackageInfo(update.Packages.Single().PackageId);
            Assert.Equal(3, info.Value.ChunkCount);

            // The downloaded package goes to the cache; the next run hands it over in the download
            // folder, where the installer takes it from.
            Assert.True((await downloader.Download(update.UpdateId, new[] { info.Value })).IsOk);
            Assert.Equal(package, File.ReadAllBytes(cache.Get("welneren-meta").Path));
            Assert.True((await downloader.Download(update.UpdateId, new[] { info.Value })).IsOk);
            Assert.Equal(package, File.ReadAllBytes(Path.Combine(downloadFolder, "welneren-meta_2.0.deb")));
        }

        [Fact]
        public async Task LogsAndAnalyticsAreUploaded()
        {
            using var standIn = await PlatformStandIn.Start();
            using var platform = new PlatformClient(standIn.EndPoint);
            var time = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);

            var logs = await platform.Service.SendLogs(new[] { new PlatformLogRecord(CoreCmdCode.SetMode, time, time, CmdType.log, "mode set", "1", 7) });
            var analytic = await platform.Service.SendAnalytic(new[] { new PlatformAnalyticReport(time, time, time.AddSeconds(30), "m1", null, "c1", MediaType.Campaign) });

            Assert.True(logs.IsOk);
            Assert.True(analytic.IsOk);
            // The last PlatformLogRecord argument, 7, must reach the upload as sequenceNumber.
            Assert.Contains("\"sequenceNumber\":7", File.ReadAllText(standIn.PathOf("uploads/logs.jsonl")));
            Assert.Contains("\"mediaId\":\"m1\"", File.ReadAllText(standIn.PathOf("uploads/analytics.jsonl")));
            Assert.NotNull(platform.Service.LastSuccessfulResponseTime);
        }

        [Fact]
        public async Task PowerScheduleIsFetched()
        {
            using var standIn = await PlatformStandIn.Start();
            File.WriteAllText(standIn.PathOf("power-management.json"),
                "{\"power\":true,\"schedule\":{\"enabled\":true,\"daySchedules\":{\"Monday\":[{\"startTime\":\"08:00:00\",\"endTime\":\"20:00:00\"}]}}}");
            using var platform = new PlatformClient(standIn.EndPoint);

            var schedule = await platform.Service.GetSchedule();

            // "power": true is read as ManualPower, and "08:00:00" as 8 hours.
            Assert.True(schedule.Value.ManualPower);
            Assert.True(schedule.Value.Schedule.Enabled);
            var interval = Assert.Single(schedule.Value.Schedule.DaySchedules[DayOfWeek.Monday]);
            Assert.Equal(TimeSpan.FromHours(8), interval.StartTime);
            Assert.NotNull(schedule.Date);
        }

        /// <summary>
        /// Lowercase hex, the form written into playlist.json.
        /// </summary>
        private static string Md5(byte[] data) => Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();

        /// <summary>
        /// Kept in memory. SaveToFile does nothing, so updates change only these properties.
        /// </summary>
        private sealed class LocalConfig : IDorreNexLocalConfig
        {
            public string Email { get; set; }
            public string AppToken { get; set; }
            public string DeviceId { get; set; }
            public string WebpageCode { get; set; }
            public long ModeCmdTime { get; set; }
            public long ScreenCmdTime { get; set; }
            public string LastUpdateId { get; set; }
            public string CurrentUpdateId { get; set; }
            public CustomCmsClientLocalConfig CustomCmsConfig { get; set; }
            public void SaveToFile(string path) { }
        }
    }
}
