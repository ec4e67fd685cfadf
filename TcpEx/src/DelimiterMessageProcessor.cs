/*
 * Splits a byte stream into messages that end with a fixed delimiter sequence. ReadAsync pulls
 * bytes one at a time through NetworkStreamEx.ReadByte until the last bytes read equal the
 * delimiter, then returns everything before it. WriteAsync sends the data followed by the
 * delimiter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TcpEx
{
    /// <summary>
    /// Message processor to read \ write message ended by custom delimiter
    /// </summary>
    public class DelimiterMessageProcessor : IMessageProcessor<byte[]>
    {
        private readonly byte[] _delimiter;

    /// <param name="delimiter">Custom delimiter</param>
    public DelimiterMessageProcessor(IEnumerable<byte> delimiter)
    {
            // The delimiter is copied to an array once, and a null sequence throws.
            _delimiter = delimiter?.ToArray() ?? throw new ArgumentException($"{nameof(delimiter)} can't be null");
        }

        /// <summary>
        /// Each call of the returned function builds a separate processor, and all of them share
        /// the same delimiter bytes.
        /// </summary>
        public static Func<IMessageProcessor<byte[]>> Factory(IEnumerable<byte> delimiter)
        {
            return () => new DelimiterMessageProcessor(delimiter);
        }

        /// <inheritdoc />
        public async Task<byte[]> ReadAsync(NetworkStreamEx networkStream)
    {
            var byteList = new List<byte>();

            // The list is filled to the delimiter length first so CheckDelimiter never indexes
            // past its end. With an empty delimiter both loops are skipped and an empty array is
            // returned.
            while (byteList.Count < _delimiter.Length)
            {
                var readByte = await networkStream.ReadByte().ConfigureAwait(false);
                if (readByte == -1)
                {
                    return null;
                }

                byteList.Add((byte)readByte);
            }

            var index = 0;
            // index is the start of the window compared against the delimiter. For example, with
            // delimiter 13,10 and input h,i,13,10, windows 0 and 1 fail and window 2 matches,
            // which gives a 2-byte result.
            while (!CheckDelimiter(index))
            {
                var readByte = await networkStream.ReadByte().ConfigureAwait(false);
                if (readByte == -1)
                {
                    return null;
                }

                byteList.Add((byte)readByte);
                index++;
            }

            var resultBytes = new byte[byteList.Count - _delimiter.Length];
            for (var i = 0; i < resultBytes.Length; i++)
            {
                resultBytes[i] = byteList[i];
            }

            return resultBytes;

            bool CheckDelimiter(int index)
            {
                for (var i = 0; i < _delimiter.Length; i++)
                {
                    if (byteList[index + i] != _delimiter[i])
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <inheritdoc />
        public async Task WriteAsync(NetworkStreamEx networkStream, byte[] data)
    {
            await networkStream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
            await networkStream.WriteAsync(_delimiter, 0, _delimiter.Length).ConfigureAwait(false);
        }
    }
}
