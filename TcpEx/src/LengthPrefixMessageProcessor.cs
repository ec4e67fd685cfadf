/*
 * Frames each message as a 4-byte Int32 length in the machine's byte order, followed by that many
 * bytes. ReadAsync reads the prefix and checks it against MaxMessageLength. It then reads the body
 * straight from BaseStream into an array that grows as data arrives. WriteAsync sends the prefix
 * and then the data.
 */
using System;
using System.Threading.Tasks;

namespace TcpEx
{
    /// <summary>
    /// Message processor using PDU structure: [Length - 4 bytes, signed][Value - Length bytes]
    /// </summary>
    public class LengthPrefixMessageProcessor : IMessageProcessor<byte[]>
    {
        /// <summary>
        /// Max message length for this processor
        /// </summary>
        public int MaxMessageLength { get; }

        /// <summary>
        /// The prefix buffer is reused by every read, so one instance must not serve two reads at
        /// once. Each call of Factory's function gives the caller its own instance.
        /// </summary>
        private readonly byte[] _prefixReadBuffer = new byte[4];

    /// <param name="maxMessageLength"><inheritdoc cref="MaxMessageLength" path="//p"/></param>
    public LengthPrefixMessageProcessor(int maxMessageLength = int.MaxValue)
    {
            MaxMessageLength = maxMessageLength;
        }

        public static Func<IMessageProcessor<byte[]>> Factory(int maxMessageLength = int.MaxValue)
        {
            return () => new LengthPrefixMessageProcessor(maxMessageLength);
        }

        /// <inheritdoc />
        public async Task<byte[]> ReadAsync(NetworkStreamEx networkStream)
    {
            var readBytes = await networkStream.BaseStream.ReadExactBytesCountAsync(_prefixReadBuffer).ConfigureAwait(false);
            // Zero bytes means the stream ended before any prefix byte arrived.
            if (readBytes == 0)
            {
                return null;
            }

            if (readBytes < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(networkStream), "Length of message can't be less than zero");
            }

            var messageLength = BitConverter.ToInt32(_prefixReadBuffer, 0);
            if (messageLength > MaxMessageLength)
            {
                throw new ArgumentOutOfRangeException(nameof(networkStream), $"Length of message is more than max message length: {messageLength} > {MaxMessageLength}");
            }

            // An empty message is returned as a zero-length array, unlike a closed connection,
            // which gives null.
            if (messageLength == 0)
            {
                return new byte[0];
            }

            // A negative prefix is reported as null, the same as a closed connection.
            if (messageLength < 0)
            {
                return null;
            }

            //Buffer grows with received data, so memory follows what was actually sent
            var message = new byte[Math.Min(messageLength, networkStream.BufferSize)];
            var receivedBytes = 0;
            while (receivedBytes < messageLength)
            {
                // For example, with BufferSize 1024 and a length of 3000, the array starts at 1024
                // bytes, grows to 2048, and is then capped at 3000. The long cast keeps the
                // doubling from overflowing int.
                if (receivedBytes == message.Length)
                {
                    var newLength = (int)Math.Min((long)message.Length * 2, messageLength);
                    Array.Resize(ref message, newLength);
                }

                readBytes = await networkStream.BaseStream.ReadAsync(message, receivedBytes, message.Length - receivedBytes).ConfigureAwait(false);
                if (readBytes == 0)
                {
                    return null;
                }

                receivedBytes += readBytes;
            }

            return message;
        }

        /// <inheritdoc />
        public async Task WriteAsync(NetworkStreamEx networkStream, byte[] data)
        {
            var prefix = BitConverter.GetBytes(data.Length);

            await networkStream.WriteAsync(prefix, 0, 4).ConfigureAwait(false);
            await networkStream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
        }
    }
}
