using System.IO;
using System.Threading.Tasks;

namespace TcpEx
{
    /// <summary>
    /// Extensions for Streams
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Read with check of same read bytes count as buffer
        /// </summary>
        /// <returns>Received bytes count</returns>
        public static int ReadExactBytesCount(this Stream stream, byte[] buffer)
    {
            return ReadExactBytesCount(stream, buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Read with check of same read bytes as <paramref name="count"/>
        /// </summary>
        /// <returns>Received bytes count</returns>
        public static int ReadExactBytesCount(this Stream stream, byte[] buffer, int offset, int count)
    {
            // additionalOffset counts bytes read so far, measured from offset.
            int additionalOffset = 0;
            // Stream.Read may return fewer bytes than requested, so reading repeats until count is
            // reached. A count of 0 returns 0 without reading.
            while (count - additionalOffset != 0)
            {
                var readBytes = stream.Read(buffer, offset + additionalOffset, count - additionalOffset);
                // Zero means end of stream. A result below count tells the caller the stream ended
                // early. For count 10, reads of 4 then 0 return 4.
                if (readBytes == 0)
                {
                    return additionalOffset;
                }
                additionalOffset += readBytes;
            }

            return additionalOffset;
        }

        /// <summary>
        /// Read with check of same read bytes count as buffer
        /// </summary>
        /// <returns>Received bytes count</returns>
        public static async Task<int> ReadExactBytesCountAsync(this Stream stream, byte[] buffer)
    {
            return await ReadExactBytesCountAsync(stream, buffer, 0, buffer.Length).ConfigureAwait(false);
        }

        /// <summary>
        /// Read with check of same read bytes as <paramref name="count"/>
        /// </summary>
        /// <returns>Received bytes count</returns>
        public static async Task<int> ReadExactBytesCountAsync(this Stream stream, byte[] buffer, int offset, int count)
    {
            int additionalOffset = 0;
            // Same loop as the synchronous version: repeat partial reads until count is reached or
            // the stream ends.
            while (count - additionalOffset != 0)
            {
                var readBytes = await stream.ReadAsync(buffer, offset + additionalOffset, count - additionalOffset).ConfigureAwait(false);
                if (readBytes == 0)
                {
                    return additionalOffset;
                }
                additionalOffset += readBytes;
            }

            return additionalOffset;
        }
    }
}
