using System;
using System.IO;

namespace TcpEx
{
    /// <summary>
    /// Config to create <see cref="TcpClientEx{T}"/>
    /// </summary>
    public class TcpClientConfig
    {
        /// <summary>
        /// With the default factory this becomes the NetworkStreamEx buffer size, which must be
        /// positive or stream creation throws.
        /// </summary>
        public int BufferSize { get; }

        /// <summary>
        /// Should accepted network messages be processed through background cycle by processor
        /// </summary>
        public bool BackgroundMessageProcess { get; }

        /// <summary>
        /// If <see cref="BackgroundMessageProcess"/> is true - should message read events be raised on ThreadPool, avoiding EventHandler blocks background processing
        /// </summary>
        public bool RaiseReadEventOnThreadPool { get; }

        /// <summary>
        /// Possibility to user create custom extended network stream wrapper
        /// </summary>
        private readonly Func<Stream, NetworkStreamEx> _networkStreamExFactory;

        /// <summary>
        /// By default the buffer is 1024 bytes, background reading is on, and read events are
        /// raised on the thread pool.
        /// </summary>
        public TcpClientConfig(int bufferSize = 1024, bool backgroundMessageProcess = true, bool raiseReadEventOnThreadPool = true,  Func<Stream, NetworkStreamEx> networkStreamExFactory = null)
        {
            BufferSize = bufferSize;
            BackgroundMessageProcess = backgroundMessageProcess;
            RaiseReadEventOnThreadPool = raiseReadEventOnThreadPool;

            // The default factory reads BufferSize when it runs. A custom factory is not bound to
            // BufferSize.
            _networkStreamExFactory = networkStreamExFactory ?? (s => new NetworkStreamEx(s, BufferSize));
        }

        public NetworkStreamEx CreateNetworkStreamEx(Stream stream)
        {
            return _networkStreamExFactory(stream);
        }
    }
}
