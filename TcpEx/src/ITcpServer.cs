using System;
using System.Collections.Generic;
using System.Net;

namespace TcpEx
{
    /// <summary>
    /// TCP server interface
    /// </summary>
    public interface ITcpServer<T> : IDisposable
    {
        /// <summary>
        /// Is server listening
        /// </summary>
        bool IsWorking { get; }

        /// <summary>
        /// Connected clients
        /// </summary>
        IReadOnlyList<ITcpClient<T>> Clients { get; }
        
        /// <summary>
        /// Message read event, triggers after accepting new message when <see cref="TcpClientConfig.BackgroundMessageProcess"/> is enabled in <see cref="ITcpClient{T}"/>.
        /// </summary>
        event EventHandler<T> ClientMessageReadEvent;

        /// <summary>
        /// New client connected event
        /// </summary>
        event EventHandler<ITcpClient<T>> ConnectEvent;

        /// <summary>
        /// Client disconnected event
        /// </summary>
        event EventHandler<ITcpClient<T>> DisconnectEvent;

        /// <summary>
        /// Unhandled exception handler, server will be closed after this event
        /// </summary>
        event EventHandler<Exception> UnhandledExceptionEvent;

        /// <summary>
        /// Start listen incoming connections
        /// </summary>
        /// <param name="address">Network address to listen</param>
        /// <param name="port">Port to listen</param>
        void Start(IPAddress address, int port);

        /// <summary>
        /// Stop accept connections
        /// </summary>
        void Stop();
    }
}
