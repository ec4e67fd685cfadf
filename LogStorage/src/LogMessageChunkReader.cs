/*
 * Reads message records from a chunk. It advances the running date by each delta, looks up the
 * value text by declared id, and pairs each message with its sequence number. Records with an
 * Unknown code are rejected.
 */
using System.IO;

using PelriVel;

namespace LogStorage
{
	internal class LogMessageChunkReader : LogChunkReader<IndexedCoreMessage>
	{
		protected override bool IsValid(IndexedCoreMessage record) => record.Message.Code != CoreCmdCode.Unknown;

		protected override IndexedCoreMessage ReadRecord(Stream stream, long sequenceNumber, ref long date)
		{
			MessageRecord record = MessageRecord.Parser.ParseDelimitedFrom(stream);

			var code = (CoreCmdCode) record.Code;
			date += record.DateDelta;

			var message = new CoreMessage((CmdType) record.Type, code, code.GetCmdText(), date, this.GetText(record.ValueId));
			return new IndexedCoreMessage(message, sequenceNumber);
		}
	}
}
