/*
 * Turns an indexed core message into an immutable, equatable log record. Code, type, text and
 * value are copied, the Unix-second message date becomes a UTC DateTime, and the index becomes
 * SequenceNumber. DeviceTimestamp is read from Utilities.UtcTime when the record is built.
 */
using System;
using Equals;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel.Platform
{
    [Equatable]
    public class PlatformLogRecord
    {
        public PlatformLogRecord(CoreCmdCode code, DateTime deviceTimestamp, DateTime messageDate, CmdType type, string text, string value, long sequenceNumber)
        {
            Code = code;
            DeviceTimestamp = deviceTimestamp;
            MessageDate = messageDate;
            Type = type;
            Text = text;
            Value = value;
            SequenceNumber = sequenceNumber;
        }

        /// <summary>
        /// Excluded from equality, so records that differ only in build time compare equal.
        /// </summary>
        [IgnoreDuringEquals]
        public DateTime DeviceTimestamp { get; }

        public DateTime MessageDate { get; }

        public CoreCmdCode Code { get; }

        /// <summary>
        /// Serialized to JSON as the enum member name.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public CmdType Type { get; }

        public string Text { get; }

        public string Value { get; }

        public long SequenceNumber { get; }

        public static PlatformLogRecord FromCoreMessage(IndexedCoreMessage indexedMessage)
        {
            if (indexedMessage == null)
            {
                throw new ArgumentNullException(nameof(indexedMessage));
            }

            var message = indexedMessage.Message;
            // FromUnixTimeSeconds throws ArgumentOutOfRangeException if the message date lies
            // outside the range DateTimeOffset can represent.
            return new PlatformLogRecord(
                message.Code,
                Utilities.UtcTime.UtcDateTime,
                DateTimeOffset.FromUnixTimeSeconds(message.Date).UtcDateTime,
                message.Type,
                message.Text,
                message.Value,
                indexedMessage.Index);
        }
    }
}
