/*
 * Passes bytes through without framing. Each read returns whatever one BaseStream read delivers,
 * up to BufferSize bytes, and each write sends the data unchanged.
 */
using System;
using System.Threading.Tasks;

namespace TcpEx
{
    /// <summary>
    /// Raw message processor - provide low-level access to underlying TCP stream
    /// </summary>
    public class RawMessageProcessor : IMessageProcessor<byte[]>
    {
        /// <summary>
        /// Buffer size
        /// </summary>
        public int BufferSize { get; }

    /// <param name="bufferSize"><inheritdoc cref="BufferSize" path="//p"/></param>
    public RawMessageProcessor(int bufferSize = 1024)
    {
            BufferSize = bufferSize;
        }

        public static Func<IMessageProcessor<byte[]>> Factory(int bufferSize = 1024)
        {
            return () => new RawMessageProcessor(bufferSize);
        }

        /// <inheritdoc />
        public async Task<byte[]> ReadAsync(NetworkStreamEx networkStream)
        {
            // A fresh buffer is allocated per call, and the result is copied to an array holding
            // exactly the bytes read. For example, 300 bytes read into a 1024-byte buffer yield a
            // 300-byte array.
            var buffer = new byte[BufferSize];
            var readBytes = await networkStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
            // Zero bytes read means the peer closed the connection, which is reported as null.
            if (readBytes == 0)
            {
                return null;
            }

            var result = new byte[readBytes];
            Array.Copy(buffer, result, readBytes);

            return result;
        }

        /// <inheritdoc />
        public Task WriteAsync(NetworkStreamEx networkStream, byte[] data)
        {
            return networkStream.WriteAsync(data, 0, data.Length);
        }
    }
}
