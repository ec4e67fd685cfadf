using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CoreService;
using LiteDB;
using MediaLibrary;
using PelriVel;
using TcpEx;
using Xunit;

namespace DorreNex.Tests.MediaLibrary
{
    public class MediaLibraryTests
    {
        [Fact]
        public async Task MediaItemIsAddedListedRemovedAndKeptInTheReopenedDatabase()
        {
            var dir = Path.Combine(Path.GetTempPath(), "medialibrary-" + Guid.NewGuid().ToString("N"));
            var mediaPath = Path.Combine(dir, "media");
            var databasePath = Path.Combine(dir, "db", "media-info.db");
            Directory.CreateDirectory(mediaPath);
            Directory.CreateDirectory(Path.GetDirectoryName(databasePath));

            // No core is connected, so the core's answers are its defaults.
            var coreService = new global::CoreService.CoreService(
                new CoreServer(new TcpServer<byte[]>(JsonMessageProcessor.Factory(), new TcpClientConfig()),
                    new RequestHandler<int, CoreMessage>(TimeSpan.FromSeconds(1)),
                    new CoreServerConfig { Address = "127.0.0.1" }),
                new CoreServiceConfig("playlist.txt", false));
            var mediaPlayer = new MediaPlayer(coreService, null, null, null, null);
            var config = new MediaLibraryConfig(Path.Combine(dir, "playlists"), "playlist.txt", mediaPath, "crm");

            (global::MediaLibrary.MediaLibrary, IDisposable) Open()
            {
                var liteRepository = new LiteRepository(databasePath);
                var locker = new object();
                var images = new MediaImageRepository(liteRepository, locker);
                var infos = new MediaInfoRepository(liteRepository, locker);
                var playlists = new PlaylistInfoRepository(liteRepository, locker);
                return (new global::MediaLibrary.MediaLibrary(coreService, images, infos, playlists, mediaPlayer, config), infos);
            }

            try
            {
                var (library, database) = Open();
                // Media from outside is written where the handler says, then added.
                var externalMediaHandler = new ExternalMediaHandler(library);
                // The clip is written at the path the handler gives, so AddMedia finds it where
                // the library expects it.
                var clipPath = externalMediaHandler.GetMediaPath("clip-id");
                MakeClip(clipPath);
                var result = await externalMediaHandler.AddMedia(new AddMediaItemArgs(clipPath, "clip-id", "Clip", null, "info"));
                Assert.True(result.DecryptionResult.IsOk);
                Assert.Equal(new[] { "clip-id" }, library.Media.Select(m => m.Id));
                var added = library.GetMediaItem("clip-id");
                Assert.Equal("clip-id.mp4", added.CoreName);
                // MakeClip makes a 2 s clip in yuv420p, and those values are read back from the
                // file.
                Assert.Equal(TimeSpan.FromSeconds(2), added.Length);
                Assert.Equal("yuv420p", added.Codec);
                Assert.True(added.Exists && added.IsUserMedia);
                Assert.Equal(global::MediaLibrary.MediaLibrary.ComputeHash(clipPath), added.Hash);
                // Disposed before Open reopens the same file, so the next library reads only what
                // was stored.
                database.Dispose();

                (library, database) = Open();
                var reloaded = Assert.Single(library.Media);
                // GetInfo is compared rather than the item, so every stored field must survive the
                // reload.
                Assert.Equal(added.GetInfo(), reloaded.GetInfo());

                await library.Delete(new[] { reloaded });
                Assert.Empty(library.Media);
                // Deleting from the library also removes the media file.
                Assert.False(File.Exists(clipPath));
                database.Dispose();

                (library, database) = Open();
                Assert.Empty(library.Media);
                // The repository is checked too, so the deletion must be persisted, not only
                // dropped from the loaded list.
                Assert.Empty(library.MediaInfoRepository.GetAll());
                database.Dispose();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Writes a 2 s, 64x64 test pattern at 10 fps, 20 frames, overwriting any file there. It
        /// needs ffmpeg on PATH, waits with no time limit, and fails the test on a nonzero exit
        /// code.
        /// </summary>
        internal static void MakeClip(string path)
        {
            var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg",
                $"-v error -y -f lavfi -i testsrc=size=64x64:rate=10 -t 2 -pix_fmt yuv420p \"{path}\"")
            {
                UseShellExecute = false
            });
            ffmpeg.WaitForExit();
            Assert.Equal(0, ffmpeg.ExitCode);
        }
    }
}
