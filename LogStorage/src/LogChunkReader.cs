/*
 * Base reader that turns one chunk stream into records. A delimited HeaderRecord gives the
 * starting date and sequence number. Each record then follows zero or more string declarations
 * that fill the shared id and text maps, and subclasses decode the record itself against the
 * running date. Reading ends at the end of the stream or once more than five errors occur, and the
 * last date is kept in Date.
 */
using System;
using System.Collections.Generic;
using System.IO;

using PelriVel;

namespace LogStorage
{
	public abstract class LogChunkReader<T>
	{
		internal Dictionary<string, int> IdMap;
		internal Dictionary<int, string> TextMap;
		internal int MaxId;

		public long Date { get; private set; }

		protected LogChunkReader()
		{
			IdMap = new Dictionary<string, int>();
			TextMap = new Dictionary<int, string>();
		}

		public List<T> ReadRecords(Stream stream) => this.ReadRecords(stream, out int readErrorCount);

		public List<T> ReadRecords(Stream stream, out int readErrorCount)
		{
			if (stream.Length == 0)
			{
				readErrorCount = 0;
				return new List<T>();
			}

			var result = new List<T>();

			try
			{
				HeaderRecord header = HeaderRecord.Parser.ParseDelimitedFrom(stream);

				long date = header.DatePivot;

				readErrorCount = 0;
				long sequenceNumber = header.SequenceNumber;

				while (stream.Position < stream.Length)
				{
					try
					{
						this.ReadStringDeclarations(stream);
						T record = this.ReadRecord(stream, sequenceNumber, ref date);

						if (this.IsValid(record))
						{
							result.Add(record);
							sequenceNumber += 1;
						}
						else
							readErrorCount += 1;
					}
					catch (Exception e)
					{
						Logger.Warn("Read log error: {0}", e.Message);
						readErrorCount += 1;
					}

					// With more than five errors the loop stops, and any records already read are
					// returned.
					if (readErrorCount > 5)
						break;
				}

				this.Date = date;
			}
			catch (Exception e)
			{
				Logger.Error("Can't read log records: " + e.Message);
				// A header that fails to parse reports 5 errors.
				readErrorCount = 5;
				return result;
			}

			return result;
		}

		protected abstract bool IsValid(T record);

		protected string GetText(int id) => this.TextMap[id];

		protected abstract T ReadRecord(Stream stream, long sequenceNumber, ref long date);

		protected void ReadStringDeclarations(Stream stream)
		{
			// The loop also consumes the first byte that is not a declaration: the record's own
			// type byte. The -1 returned at end of stream ends it too.
			for (var type = (LogRecordType) stream.ReadByte(); type == LogRecordType.StringDeclaration; type = (LogRecordType) stream.ReadByte())
			{
				var stringDeclaration = StringDeclarationRecord.Parser.ParseDelimitedFrom(stream);
				this.AddTextDeclaration(stringDeclaration.Id, stringDeclaration.Text);
			}
		}

		private void AddTextDeclaration(int id, string text)
		{
			// An identical redeclaration is ignored. A clashing id or text makes Add throw, which
			// ReadRecords counts as a read error.
			if (this.TextMap.TryGetValue(id, out string oldText))
				if (oldText == text)
					return;

			this.TextMap.Add(id, text);
			this.IdMap.Add(text, id);

			if (id > this.MaxId)
				this.MaxId = id;
		}
	}
}
