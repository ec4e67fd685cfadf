using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using DorreNex.Tests.DorreNex;
using DorreNex.Tests.Wifi;
using Newtonsoft.Json;
using PelriVel;
using PelriVel.SingleApp;
using SingleAppClient;
using TcpEx;
using Xunit;

namespace DorreNex.Tests.SingleApp
{
    /// <summary>
    /// The media and update upload servers of the running DorreNexApp, with SingleAppClient's clients.
    /// </summary>
    public class UploadTests
    {
        [Fact]
        public async Task MediaSentInChunksLandsInTheLibrary()
        {
            if (PrivateView.RunTestInside(typeof(UploadTests)))
            {
                return;
            }

            using var device = await DorreNexDevice.Start();
            device.Core.Replies[(int)CoreCmdCode.AddMediaToCoreDatabase] = "OK";
            var data = new byte[300 * 1024];
            new Random(1).NextBytes(data);

            var upload = await device.Client().UploadMedia(new MediaUploadArgs("Clip", "clip-2", data, connectTimeout: TimeSpan.FromSeconds(5)));
            var media = await device.Client().GetMedia(new[] { "clip-2" });

            Assert.True(upload.IsOk, upload.Value);
            Assert.Equal("Clip", media.Value.Single().Name);
            Assert.Equal(data, File.ReadAllBytes(device.Program.MediaLibrary.GetMediaItem("clip-2").Path));
            await device.CoreGot(CoreCmdCode.AddMediaToCoreDatabase, v => v == device.Program.MediaLibrary.GetMediaItem("clip-2").CoreName);
        }

        [Fact]
        public async Task MediaUploadWithAWrongTokenIsRefused()
        {
            if (PrivateView.RunTestInside(typeof(UploadTests)))
            {
                return;
            }

            using var device = await DorreNexDevice.Start();
            using var client = new MediaUploadClient("wrong", SslProtocols.None);

            await client.Connect(IPAddress.Loopback, device.Config.AppServiceSettings.MediaServerPort, TimeSpan.FromSeconds(5));
            var result = await client.UploadMedia(new MediaUploadArgs("Clip", "clip-4", new byte[] { 1, 2, 3 })).WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal((DataUploadResult.Error, "Invalid token"), (result.Result, result.Message));
            Assert.Null(device.Program.MediaLibrary.GetMediaItem("clip-4"));
        }

        [Fact]
        public async Task CorruptChunkIsAskedForAgain()
        {
            if (PrivateView.RunTestInside(typeof(UploadTests)))
            {
                return;
            }

            using var device = await DorreNexDevice.Start();
            var data = new byte[100 * 1024];
            new Random(2).NextBytes(data);
            var requests = new ConcurrentQueue<ChunkRequest>();
            var finish = new TaskCompletionSource<FinishMediaMessage>();
            var spoilt = new[] { 0 };
            using var app = await StartRawUpload(device, "clip-3", data, (app, message) =>
            {
                if (message.Header.Code == DataUploadCmdCode.ReportFinish)
                {
                    finish.TrySetResult(JsonConvert.DeserializeObject<FinishMediaMessage>(message.Header.Value));
                    return;
                }

                var request = JsonConvert.DeserializeObject<ChunkRequest>(message.Header.Value);
                requests.Enqueue(request);
                var reply = ChunkReply(data, request);
                // The first answer for the first chunk is spoilt after its hash was taken.
                if (request.Index == 0 && Interlocked.Exchange(ref spoilt[0], 1) == 0)
                {
                    reply.Data[0] ^= 0xFF;
                }
                app.WriteAsync(reply);
            });
            var result = await finish.Task.WaitAsync(TimeSpan.FromSeconds(30));

            Assert.Equal(DataUploadResult.Ok, result.Result);
            Assert.Equal(2, requests.Count(r => r.Index == 0));
            Assert.Equal(data, File.ReadAllBytes(device.Program.MediaLibrary.GetMediaItem("clip-3").Path));
        }

        [Fact]
        public async Task EachMediaUploadHearsOnlyItsOwnOutcome()
        {
            if (PrivateView.RunTestInside(typeof(UploadTests)))
            {
                return;
            }

            using var device = await DorreNexDevice.Start();
            var data = new byte[100 * 1024];
            new Random(3).NextBytes(data);

            async Task<(TcpClientEx<DataUploadMessage>, ConcurrentQueue<FinishMediaMessage>, Task<ChunkRequest>)> Upload(string id, byte[] bytes, bool answer)
            {
                var finishes = new ConcurrentQueue<FinishMediaMessage>();
                var asked = new TaskCompletionSource<ChunkRequest>();
                var app = await StartRawUpload(device, id, bytes, (app, message) =>
                {
                    if (message.Header.Code == DataUploadCmdCode.ReportFinish)
                    {
                        finishes.Enqueue(JsonConvert.DeserializeObject<FinishMediaMessage>(message.Header.Value));
                        return;
                    }

                    var request = JsonConvert.DeserializeObject<ChunkRequest>(message.Header.Value);
                    asked.TrySetResult(request);
                    if (answer)
                    {
                        app.WriteAsync(ChunkReply(bytes, request));
                    }
                });
                return (app, finishes, asked.Task);
            }

            async Task<DataUploadResult[]> Results(ConcurrentQueue<FinishMediaMessage> finishes)
            {
                for (int i = 0; i < 300 && finishes.IsEmpty; i++)
                {
                    await Task.Delay(100);
                }

                await Task.Delay(1000);
                return finishes.Select(f => f.Result).ToArray();
            }

            // The first app cancels while a second upload is the latest: only the first one stops.
            var (first, firstFinishes, firstAsked) = await Upload("clip-5", data, false);
            var request = await firstAsked.WaitAsync(TimeSpan.FromSeconds(30));
            var (second, secondFinishes, secondAsked) = await Upload("clip-6", data, true);
            await secondAsked.WaitAsync(TimeSpan.FromSeconds(30));
            await first.WriteAsync(SingleAppClient.Utils.GetCancelledChunkResponse(request.Filename, request.Index));
            // An empty file is downloaded but can't be added: its app hears of the failure alone.
            var (third, thirdFinishes, _) = await Upload("clip-7", Array.Empty<byte>(), true);

            Assert.Equal(new[] { DataUploadResult.Canceled }, await Results(firstFinishes));
            Assert.Equal(new[] { DataUploadResult.Ok }, await Results(secondFinishes));
            Assert.Equal(new[] { DataUploadResult.Error }, await Results(thirdFinishes));
            first.Dispose();
            second.Dispose();
            third.Dispose();
        }

        [Fact]
        public async Task UpdatePackageReachesTheInstaller()
        {
            if (PrivateView.RunTestInside(typeof(UploadTests)))
            {
                return;
            }

            using var device = await DorreNexDevice.Start();
            var package = MakeDebianPackage(device.Folder, "appapi-test-tool", "1.2.3");
            var appPackage = new AppPackage("appapi-test-tool", "1.2.3", package.Length);
            var chunks = new InMemoryChunkProvider();
            chunks.AddPackage(appPackage.PackageId, package);
            using var client = new UpdateUploadClient(chunks, device.Token(), SslProtocols.None);
            TimeSpan? expectedInstallTime = null;
            client.StartInstallUpdateEvent += (_, time) => expectedInstallTime = time;

            await client.Connect(IPAddress.Loopback, device.Config.AppServiceSettings.UpdateServerPort, TimeSpan.FromSeconds(5));
            // An update the app cancels does not hold back the next one.
            var canceled = await client.UploadPackages(new UpdateUploadArgs(new[] { appPackage }, token: new CancellationToken(true))).WaitAsync(TimeSpan.FromSeconds(60));
            var result = await client.UploadPackages(new UpdateUploadArgs(new[] { appPackage })).WaitAsync(TimeSpan.FromSeconds(60));

            Assert.Equal(DataUploadResult.Canceled, canceled.Result);
            Assert.Equal((DataUploadResult.Ok, PackageInstallResult.Ok), (result.Result, result.InstallResult));
            Assert.Equal(TimeSpan.FromMinutes(1), expectedInstallTime);
            Assert.Contains("appapi-test-tool 1.2.3", File.ReadAllLines(Path.Combine(PrivateView.StateFolder, "installed-packages")));
        }

        /// <summary>
        /// An app's own connection to the media upload server, starting the upload of data as id;
        /// onMessage gets every message the server sends on it.
        /// </summary>
        private static async Task<TcpClientEx<DataUploadMessage>> StartRawUpload(DorreNexDevice device, string id, byte[] data,
            Action<TcpClientEx<DataUploadMessage>, DataUploadMessage> onMessage)
        {
            var app = new TcpClientEx<DataUploadMessage>(new DataUploadMessageProcessor(),
                new TcpClientConfig(1024, true, true, s => SingleAppClient.Utils.NetworkStreamExFactory(s, 1024, SslProtocols.None)));
            app.MessageReadEvent += (_, message) => onMessage(app, message);
            await app.Connect(IPAddress.Loopback, device.Config.AppServiceSettings.MediaServerPort);
            var start = new StartUploadMediaMessage("Clip", id, data.Length, SingleAppClient.Utils.GetHash(data, 0, data.Length), device.Token(), "");
            await app.WriteAsync(new DataUploadMessage(new DataUploadHeader(DataUploadCmdCode.StartUpload, JsonConvert.SerializeObject(start)), Array.Empty<byte>()));
            return app;
        }

        private static DataUploadMessage ChunkReply(byte[] data, ChunkRequest request) =>
            SingleAppClient.Utils.GetChunkMessage(request.Filename, request.Index, data.Skip(request.Index * request.Size).Take(request.Size).ToArray());

        private static byte[] MakeDebianPackage(string folder, string name, string version)
        {
            var root = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.Combine(root, "DEBIAN"));
            File.WriteAllText(Path.Combine(root, "DEBIAN", "control"),
                $"Package: {name}\nVersion: {version}\nArchitecture: all\nMaintainer: test <test@example.com>\nDescription: test package\n");
            using var process = Process.Start("dpkg-deb", new[] { "--build", root, root + ".deb" });
            process.WaitForExit();
            return File.ReadAllBytes(root + ".deb");
        }
    }
}
