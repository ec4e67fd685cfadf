using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using LogStorage;
using PelriVel;
using Xunit;

namespace DorreNex.Tests.LogStorage
{
    public class LogStorageTests
    {
        [Fact]
        public void RecordsAreArchivedInChunksReadBackAndFoundAgainAfterRestart()
        {
            var dir = Path.Combine(Path.GetTempPath(), "logstorage-" + Guid.NewGuid().ToString("N"));
            var fileSystem = new FileSystem();
            var syncHandler = new FileSystemSyncHandler(TerminalManager.GetTerminal());
            // With two records per chunk, the three messages give one archived chunk and one open
            // chunk holding the third.
            var messageConfig = new MessageLogStorageConfig
            {
                StoragePath = Path.Combine(dir, "messages"),
                ChunkRecordCount = 2,
                MaxArchiveSizeKb = 1024,
                SequenceNumberFilepath = Path.Combine(dir, "sequence.txt")
            };
            var analyticConfig = new AnalyticReportStorageConfig
            {
                StoragePath = Path.Combine(dir, "analytics"),
                ChunkRecordCount = 10,
                MaxArchiveSizeKb = 1024
            };
            // Each call builds a new LogService over the same folders, so the second block sees
            // only what reached disk, as after a restart.
            LogService CreateLogService() => new LogService(null,
                new MessageLogStorage(syncHandler, fileSystem, messageConfig),
                new AnalyticReportStorage(syncHandler, fileSystem, analyticConfig),
                null, TimeSpan.FromMinutes(1));

            var now = DateTimeOffset.UtcNow;
            // The third message has the same type, code and text as the first, and its time lies
            // between the other two. Records still come back in the order added, with duplicates
            // kept.
            var messages = new[]
            {
                CoreMessage.Create(CmdType.log, CoreCmdCode.Reboot, now, "first"),
                CoreMessage.Create(CmdType.warning, CoreCmdCode.ScreenOn, now.AddSeconds(5), "second"),
                CoreMessage.Create(CmdType.log, CoreCmdCode.Reboot, now.AddSeconds(3), "first"),
            };
            var report = new CoreAnalyticReport(CmdType.mediaViewV2, "campaign", "media", 1000, 1060);

            try
            {
                using (var logService = CreateLogService())
                {
                    foreach (var message in messages)
                    {
                        logService.Add(message);
                    }
                    logService.Add(report);
                    // The first two records filled a chunk and were archived; the third waits in
                    // the open chunk.
                    Assert.Single(logService.GetLogArchiveIdentifiers());
                    // Ten reports fill an analytic chunk, so the single report is archived only by
                    // closing the chunk here, before dispose.
                    logService.ArchiveCurrentAnalyticChunk();
                }

                using (var logService = CreateLogService())
                {
                    // The open chunk with the third message survived the restart. Archiving it now
                    // gives two log archives.
                    logService.ArchiveCurrentLogChunk();
                    var ids = logService.GetLogArchiveIdentifiers();
                    Assert.Equal(2, ids.Count);
                    var records = ids.SelectMany(id => logService.GetLogArchive(id).Records).ToList();
                    Assert.Equal(messages, records.Select(r => r.Message));
                    // Indexes continue across chunks and across the restart: 0 and 1 in the first
                    // archive, 2 in the second.
                    Assert.Equal(new long[] { 0, 1, 2 }, records.Select(r => r.Index));

                    var analyticId = Assert.Single(logService.GetAnalyticArchiveIdentifiers());
                    Assert.Equal(new[] { report }, logService.GetAnalyticArchive(analyticId).Records);

                    // Deleting one archive must leave the other listed.
                    Assert.True(logService.DeleteLogArchive(ids[0]));
                    Assert.Equal(new[] { ids[1] }, logService.GetLogArchiveIdentifiers());
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
