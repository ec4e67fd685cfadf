/*
 * Reads analytic reports from a chunk. Each record's delta is added to the running date to give
 * the start, and the stored duration is added to that start to give the end.
 */
using System.IO;

using PelriVel;

namespace LogStorage
{
	internal class LogAnalyticChunkReader : LogChunkReader<CoreAnalyticReport>
	{
		protected override bool IsValid(CoreAnalyticReport record) => record.Type == CmdType.mediaViewV2;

		protected override CoreAnalyticReport ReadRecord(Stream stream, long sequenceNumber, ref long date)
		{
			AnalyticReportRecord record = AnalyticReportRecord.Parser.ParseDelimitedFrom(stream);
			date += record.StartDateDelta;
			return new CoreAnalyticReport(CmdType.mediaViewV2, GetText(record.CampaignId), GetText(record.MediaId), date, date + record.Duration);
		}
	}
}
