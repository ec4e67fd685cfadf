/*
 * Extracts one JSON object per read by counting brace depth, ignoring bytes before the first '{'
 * and braces inside quoted strings. ReadAsync tracks the depth, whether it is inside a string, and
 * whether the previous byte was an escaping backslash. WriteAsync sends the data as given, with no
 * framing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TcpEx
{
    /// <summary>
    /// Message processor to read \ write JSON encoded message
    /// </summary>
    public class JsonMessageProcessor : IMessageProcessor<byte[]>
    {
        private const byte JsonStartByte = (byte)'{';
        private const byte JsonEndByte = (byte)'}';
        private const byte QuoteByte = (byte)'\"';
        private const byte EscapeCharByte = (byte)'\\';

        public static Func<IMessageProcessor<byte[]>> Factory()
        {
            return () => new JsonMessageProcessor();
        }

        /// <inheritdoc />
        public async Task<byte[]> ReadAsync(NetworkStreamEx networkStream)
        {
            var byteList = new List<byte>();
            var jsonLevel = 0; //Message can start only with '{' symbol
            var isFiltered = false;
            var isEscaped = false;
            // Every byte before the first '{' is discarded, so the result always starts with '{'.
            while (jsonLevel == 0)
            {
                var readByte = await networkStream.ReadByte().ConfigureAwait(false);
                if (readByte == -1)
                {
                    return null;
                }

                if ((byte)readByte == JsonStartByte)
                {
                    byteList.Add((byte)readByte);
                    jsonLevel++;
                }
            }

            while (jsonLevel != 0)
            {
                var readByte = await networkStream.ReadByte().ConfigureAwait(false);
                if (readByte == -1)
                {
                    return null;
                }

                byteList.Add((byte)readByte);

                //quote toggles string state unless it is escaped
                if ((byte)readByte == QuoteByte && !isEscaped)
                {
                    isFiltered = !isFiltered;
                }

                // A backslash escapes only the next byte, and only inside a string. A second
                // backslash clears the flag, so a quote that follows \\ still ends the string.
                isEscaped = isFiltered && !isEscaped && (byte)readByte == EscapeCharByte;

                // For example, with {"a":"}"} the '}' inside quotes is skipped and the depth
                // returns to 0 only at the final byte, so all 9 bytes are returned.
                if (!isFiltered)
                {
                    if ((byte)readByte == JsonStartByte)
                    {
                        jsonLevel++;
                    }
                    else if ((byte)readByte == JsonEndByte)
                    {
                        jsonLevel--;
                    }
                }
            }

            return byteList.ToArray();
        }

        /// <inheritdoc />
        public Task WriteAsync(NetworkStreamEx networkStream, byte[] data)
        {
            return networkStream.WriteAsync(data, 0, data.Length);
        }
    }
}
