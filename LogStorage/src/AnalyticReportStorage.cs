/*
 * Stores analytic reports in chunked log files through the LogStorage base, using the configured
 * path, chunk record count and archive size limit. Each report is written as a type byte and then
 * a length-delimited AnalyticReportRecord, with its texts turned into ids and its start date into
 * a delta.
 */
using System.IO;
using System.IO.Abstractions;

using PelriVel;
using Google.Protobuf;

namespace LogStorage
{
	public sealed class AnalyticReportStorage : LogStorage<CoreAnalyticReport>
	{
		public AnalyticReportStorage(IFileSystemSyncHandler fileSystemSyncHandler, IFileSystem fileSystem, AnalyticReportStorageConfig config)
			: base(config.StoragePath, config.ChunkRecordCount, config.MaxArchiveSizeKb, null, fileSystemSyncHandler, fileSystem) { }

		protected override LogChunkReader<CoreAnalyticReport> CreateReader() => new LogAnalyticChunkReader();

		protected override void WriteToStream(CoreAnalyticReport value, Stream stream)
		{
			// Narrowed with an int cast, because the record keeps only an int32 duration.
			int duration = (int) (value.EndDate - value.StartDate);

			AnalyticReportRecord record = new AnalyticReportRecord()
			{
				CampaignId = GetTextId(value.CampaignId),
				MediaId = GetTextId(value.MediaId),
				StartDateDelta = GetDateDelta(value.StartDate),
				Duration = duration
			};

			// The reader's ReadStringDeclarations consumes this byte, which marks where
			// declarations end.
			stream.WriteByte((byte) LogRecordType.AnalyticReport);
			record.WriteDelimitedTo(stream);
		}
	}
}
