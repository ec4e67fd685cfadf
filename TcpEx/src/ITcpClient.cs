using System;
using System.Threading.Tasks;

namespace TcpEx
{
    /// <summary>
    /// TCP client interface
    /// </summary>
    public interface ITcpClient<T> : IDisposable
    {
        /// <summary>
        /// Is client still connected
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Read message, to use this method - <see cref="TcpClientConfig.BackgroundMessageProcess"/> should be set to <see langword="false"/>
        /// </summary>
        /// <returns>Received message - <see langword="null"/> if connection was closed</returns>
        Task<T> ReadAsync();

        /// <summary>
        /// Write single message
        /// </summary>
        /// <param name="data">Message to write</param>
        Task WriteAsync(T data);

        /// <summary>
        /// Disconnect
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Message read event, triggers after accepting new message when <see cref="TcpClientConfig.BackgroundMessageProcess"/> is enabled.
        /// </summary>
        event EventHandler<T> MessageReadEvent;

        /// <summary>
        /// Disconnect event, triggered after disconnection for any reason
        /// </summary>
        event EventHandler DisconnectEvent;
    }
}
