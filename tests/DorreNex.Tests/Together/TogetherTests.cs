using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DorreNex.Tests.DorreNex;
using DorreNex.Tests.MediaLibrary;
using DorreNex.Tests.SingleApp;
using DorreNex.Tests.Wifi;
using PelriVel;
using PelriVel.SingleApp;
using Xunit;

namespace DorreNex.Tests.Together
{
    /// <summary>
    /// DorreNexApp on its shipped config with CyvoLin as its core: "mono CyvoLin.exe -p ./" on a
    /// copy of CyvoLin's shipped settings (the display board is its register file "i2c", the player
    /// the VlcRc stand-in), both in one private view with its own network, so the shipped ports
    /// (core port 1336) are theirs.
    /// </summary>
    public class TogetherTests
    {
        [Fact]
        public async Task CyvoLinServesTheCoreLinkBothWays()
        {
            if (PrivateView.RunTestInside(GetType()))
            {
                return;
            }

            var events = new ConcurrentQueue<CoreEventArgs>();
            string settings = Directory.CreateTempSubdirectory("cyvolin-").FullName;
            Process cyvolin = null;
            try
            {
                // The program's start waits for CyvoLin: it connects and answers GET_SCREEN_ANGLE.
                using var device = await DorreNexDevice.Start(startCore: d =>
                {
                    d.Program.CoreService.CoreEvent += (_, e) => events.Enqueue(e);
                    cyvolin = StartCyvoLin(settings, d.Folder);
                });

                // CyvoLin's notice on connect reaches the events and the log storage.
                Assert.Contains(events, e => e.EventType == CoreEventType.Log && e.Message.Code == CoreCmdCode.MonitorIsTurnedOn);
                var logs = device.Program.LogService;
                logs.ArchiveCurrentLogChunk();
                Assert.Contains(logs.GetLogArchiveIdentifiers().SelectMany(id => logs.GetLogArchive(id).Records),
                    r => r.Message.Code == CoreCmdCode.MonitorIsTurnedOn);

                // The app's brightness 50 reaches the display board as the colour of that level in
                // fw.json (R 128, G 55, B 70 in registers 2, 1, 0); the board's test colours follow
                // it every 3 s, so the registers are watched from before the command.
                bool shown = false;
                using var stop = new CancellationTokenSource();
                var watch = Task.Run(async () =>
                {
                    while (!stop.IsCancellationRequested && !(shown = Registers(settings).SequenceEqual(new byte[] { 70, 55, 128 })))
                    {
                        await Task.Delay(2);
                    }
                });
                var response = await device.Client().SetBrightness(50);
                Assert.Equal(HttpStatusCode.OK, response.Status);
                Assert.True(await DorreNexDevice.Until(() => shown, 10));
                stop.Cancel();
                await watch;

                // Clips uploaded through the app land in the media folder the two share, and
                // CyvoLin finds each and records it in its media database.
                foreach (var id in new[] { "clip-1", "clip-2" })
                {
                    string clip = Path.Combine(settings, id + ".mp4");
                    MediaLibraryTests.MakeClip(clip);
                    Assert.True((await device.Client().UploadMedia(new MediaUploadArgs("Clip", id, File.ReadAllBytes(clip)))).IsOk);
                }

                Assert.True(await DorreNexDevice.Until(() => Regex.Matches(CyvoLinLog(settings), "ADD_MEDIA_TO_DATABASE OK").Count == 2, 10));
            }
            finally
            {
                if (cyvolin != null)
                {
                    // With its player stand-in.
                    cyvolin.Kill(true);
                    cyvolin.WaitForExit();
                }

                Directory.Delete(settings, true);
            }
        }

        /// <summary>
        /// CyvoLin.exe as the build left it (the path is written by DorreNex.Tests.csproj).
        /// </summary>
        private static Process StartCyvoLin(string settings, string dorreNex)
        {
            string source = DorreNexDevice.Source();
            DorreNexDevice.CopyFolder(Path.Combine(source, "CyvoLin", "settings"), settings);
            // One media folder and one playlist folder for both, as the README's start joins them.
            foreach (var (link, folder) in new[] { ("media", "files"), ("playlists", "playlists") })
            {
                Directory.CreateSymbolicLink(Path.Combine(settings, link), Directory.CreateDirectory(Path.Combine(dorreNex, "media", folder)).FullName);
            }

            string exe = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "cyvolin-exe")).Trim();
            return Process.Start(new ProcessStartInfo("bash", $"-c \"exec mono '{exe}' -p ./ > cyvolin.log 2>&1\"")
            {
                WorkingDirectory = settings,
                Environment = { ["CYVOLIN_STUBS"] = Path.Combine(source, "stubs") },
                UseShellExecute = false
            });
        }

        private static string CyvoLinLog(string settings)
        {
            using var log = new StreamReader(new FileStream(Path.Combine(settings, "cyvolin.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return log.ReadToEnd();
        }

        private static byte[] Registers(string settings)
        {
            using var registers = new FileStream(Path.Combine(settings, "i2c"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var colour = new byte[3];
            registers.ReadExactly(colour);
            return colour;
        }
    }
}
