/*
 * Wraps a Stream with a one-buffer read cache so callers can pull single bytes without a socket
 * read for each byte. ReadByte refills _cacheBuffer from BaseStream when the cache is used up.
 * ReadAsync and WriteAsync go straight to BaseStream.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace TcpEx
{
    /// <summary>
    /// Network stream
    /// </summary>
    public class NetworkStreamEx : IDisposable
    {
        /// <summary>
        /// Base stream
        /// </summary>
        public Stream BaseStream { get; }

        /// <summary>
        /// Buffer size aka maximum message size
        /// </summary>
        public int BufferSize { get; }

        private readonly byte[] _cacheBuffer;
        /// <summary>
        /// Views the filled part of _cacheBuffer. It is replaced on each refill and starts empty,
        /// so the first ReadByte triggers a read.
        /// </summary>
        private MemoryStream _cacheStream;

    /// <param name="stream"><inheritdoc cref="BaseStream" path="//p"/></param>
    /// <param name="bufferSize"><inheritdoc cref="BufferSize" path="//p"/></param>
    public NetworkStreamEx(Stream stream, int bufferSize)
    {
            if (bufferSize <= 0)
            {
                throw new ArgumentException($"{nameof(BufferSize)} shoud be positive");
            }
            BufferSize = bufferSize;

            BaseStream = stream ?? throw new NullReferenceException("Input stream can't be null");
            _cacheBuffer = new byte[BufferSize];
            _cacheStream = new MemoryStream(_cacheBuffer, 0, 0);
        }

        /// <summary>
        /// Read single byte
        /// </summary>
        public async Task<int> ReadByte()
    {
            // Position equal to Length means every cached byte has been returned.
            if (_cacheStream.Length == _cacheStream.Position)
            {
                var readBytes = await BaseStream.ReadAsync(_cacheBuffer, 0, _cacheBuffer.Length).ConfigureAwait(false);

                // End of stream is signalled as -1, matching Stream.ReadByte.
                if (readBytes == 0)
                {
                    return -1;
                }

                _cacheStream = new MemoryStream(_cacheBuffer, 0, readBytes);
            }

            return _cacheStream.ReadByte();
        }

        /// <summary>
        /// Read bytes
        /// </summary>
        public Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            // Bytes already cached by ReadByte are not returned here.
            return BaseStream.ReadAsync(buffer, offset, count);
        }

        /// <summary>
        /// Write bytes
        /// </summary>
        public Task WriteAsync(byte[] buffer, int offset, int count)
        {
            return BaseStream.WriteAsync(buffer, offset, count);
        }
        
        public void Dispose()
        {
            // Closes both the wrapped stream and the cache view.
            BaseStream.Close();
            _cacheStream.Close();
        }
    }
}
