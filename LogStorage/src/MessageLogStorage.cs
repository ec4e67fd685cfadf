/*
 * Writes each IndexedCoreMessage as a message record of code, type, date delta and string id.
 * LogMessageChunkReader reads these back.
 */
using Google.Protobuf;
using PelriVel;
using System.IO;
using System.IO.Abstractions;

namespace LogStorage
{
    public class MessageLogStorage: LogStorage<IndexedCoreMessage>
    {
        public MessageLogStorage(IFileSystemSyncHandler fileSystemSyncHandler, IFileSystem fileSystem, MessageLogStorageConfig config)
            : base(config.StoragePath, 
                  config.ChunkRecordCount, 
                  config.MaxArchiveSizeKb, 
                  config.SequenceNumberFilepath, 
                  fileSystemSyncHandler, 
                  fileSystem)
        {
        }

        protected override LogChunkReader<IndexedCoreMessage> CreateReader() => new LogMessageChunkReader();

        protected override void WriteToStream(IndexedCoreMessage value, Stream stream)
        {
            // GetTextId runs while the record is built, before the type byte below is written. Any
            // new string declaration therefore lands ahead of the message that refers to it.
            var record = new MessageRecord
            {
                Code = (int)value.Message.Code,
                Type = (int)value.Message.Type,
                DateDelta = GetDateDelta(value.Message.Date),
                ValueId = GetTextId(value.Message.Value)
            };

            stream.WriteByte((byte) LogRecordType.Message);
            record.WriteDelimitedTo(stream);
        }
    }
}
