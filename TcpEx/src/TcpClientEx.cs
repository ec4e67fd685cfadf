/*
 * Wraps a TcpClient so that typed messages of T are read and written through an IMessageProcessor
 * over a NetworkStreamEx built from the config. A client is either connected later through Connect
 * or passed in already connected, and both paths create the stream in OnConnect. When
 * BackgroundMessageProcess is on, a background loop reads messages one at a time and raises
 * MessageReadEvent; otherwise callers read with ReadAsync. Reads and writes each go through their
 * own semaphore. Any read or write failure, and a null read, closes the connection and raises
 * DisconnectEvent.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace TcpEx
{
    /// <summary>
    /// TCP client with configurable message processor and 
    /// background cycle for accepting incoming messages
    /// </summary>
    public class TcpClientEx<T> : ITcpClient<T>
    {
        /// <summary>
        /// TCP client
        /// </summary>
        private TcpClient _client;

        /// <summary>
        /// Network stream
        /// </summary>
        private NetworkStreamEx _networkStream;

        /// <summary>
        /// Message processor 
        /// </summary>
        private readonly IMessageProcessor<T> _messageProcessor;

        /// <summary>
        /// Connected status
        /// </summary>
        public bool Connected => _client.Connected;

        /// <summary>
        /// Target address
        /// </summary>
        public IPAddress Address { get; private set; }

        /// <summary>
        /// Target port
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Config
        /// </summary>
        public TcpClientConfig Config { get; }
        
        /// <summary>
        /// Disconnect event
        /// </summary>
        public event EventHandler DisconnectEvent;

        /// <summary>
        /// Unhandled exception event
        /// </summary>
        public event EventHandler<Exception> UnhandledExceptionEvent;

        /// <summary>
        /// Message handler
        /// </summary>
        private EventHandler<T> _messageReadEvent;

        /// <summary>
        /// Message read event, triggers after accepting new message when <see cref="TcpClientConfig.BackgroundMessageProcess"/> is enabled.
        /// </summary>
        public event EventHandler<T> MessageReadEvent
        {
            add
            {
                // Only the background cycle raises this event, so subscribing without it is
                // rejected rather than left silent.
                if (!Config.BackgroundMessageProcess)
                {
                    throw new Exception($"{nameof(MessageReadEvent)} is not supported without background message processing");
                }

                // The lock keeps concurrent add and remove calls from losing a subscription, since
                // combining delegates is not atomic.
                lock (_messageReadEventLock)
                {
                    _messageReadEvent += value;
                }
            }
            remove
            {
                if (!Config.BackgroundMessageProcess)
                {
                    throw new Exception($"{nameof(MessageReadEvent)} is not supported without background message processing");
                }

                lock (_messageReadEventLock)
                {
                    _messageReadEvent -= value;
                }
            }
        }

        /// <summary>
        /// Reads and writes have separate semaphores, so one read and one write may run at once but
        /// never two of either; SemaphoreSlim is used because a lock cannot be held across an
        /// await.
        /// </summary>
        private readonly SemaphoreSlim _readLock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        private readonly object _messageReadEventLock = new object();

        public TcpClientEx(IMessageProcessor<T> processor, TcpClientConfig config, TcpClient client = null)
        {
            Config = config;
            _messageProcessor = processor;
            // Without a given client a new, unconnected one is created, and Connect must be called
            // before reading or writing.
            _client = client ?? new TcpClient();

            if (_client.Connected)
            {
                // An accepted client starts reading in StartReading, once the server has
                // subscribed its handlers.
                OnConnect(false);
            }
        }

        /// <summary>
        /// Starts the background read of an accepted client.
        /// </summary>
        internal void StartReading()
        {
            if (Config.BackgroundMessageProcess)
            {
                Task.Run(BackgroundMessageProcessCycle);
            }
        }
        
        /// <inheritdoc />
        public Task Connect(IPAddress address, int port, CancellationToken token = default)
        {
            // TimeSpan.MaxValue is the marker for no timeout in the overload below.
            return Connect(address, port, TimeSpan.MaxValue, token);
        }

        /// <inheritdoc />
        public async Task Connect(IPAddress address, int port, TimeSpan timeout, CancellationToken token = default)
        {
            Address = address;
            Port = port;
            // Completes when the token is cancelled, so cancellation can win the WhenAny race
            // below.
            var cancelCompletionSource = new TaskCompletionSource<bool>();

            var connectTask = _client.ConnectAsync(address, port);

            //Register cancel
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(token))
            using (cts.Token.Register(() => cancelCompletionSource.TrySetResult(true)))
            {
                // With no timeout only the connect and the cancel tasks race, because Task.Delay
                // rejects TimeSpan.MaxValue.
                await(timeout == TimeSpan.MaxValue
                        ? Task.WhenAny(connectTask, cancelCompletionSource.Task)
                        : Task.WhenAny(connectTask, cancelCompletionSource.Task, Task.Delay(timeout))).ConfigureAwait(false);
            }

            // Cancellation is checked first, so it wins even if the connect also finished.
            if (token.IsCancellationRequested)
            {
                Dispose();
                throw new TaskCanceledException();
            }

            // If the connect task is still running, the delay task won the race.
            if (!connectTask.IsCompleted)
            {
                Dispose();
                throw new TimeoutException();
            }

            OnConnect();
        }

        private void OnConnect(bool startReading = true)
        {
            // The stream must exist before StartReading, ReadAsync or WriteAsync, since each uses
            // it.
            _networkStream = Config.CreateNetworkStreamEx(_client.GetStream());

            if (startReading && _client.Connected)
            {
                StartReading();
            }
        }

        /// <summary>
        /// Background cycle code to receive new incoming messages
        /// </summary>
        private async Task BackgroundMessageProcessCycle()
    {
        try
            {
                // The loop ends when the socket reports disconnected, when a null message is read,
                // or when an exception is thrown.
                while (_client.Connected)
                {
                    var dataReceived = await ReadAsyncInner().ConfigureAwait(false);
                    if (dataReceived == null)
                    {
                        break;
                    }

                    // On the thread pool, a slow handler does not hold up the next read, but
                    // handlers for successive messages may run out of order; inline, the next read
                    // waits for all handlers to return.
                    if (Config.RaiseReadEventOnThreadPool)
                    {
                        RaiseReadEventOnThreadPool(dataReceived);
                    }
                    else
                    {
                        _messageReadEvent?.Invoke(this, dataReceived);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception may come from a read, which has already disconnected, or from a
                // handler run inline; in both cases the loop stops.
                UnhandledExceptionEvent?.Invoke(sender: this, e: e);
            }
        }

        /// <summary>
        /// Helper method to handle message read event
        /// </summary>
        /// <param name="message"></param>
        private void RaiseReadEventOnThreadPool(T message)
        {
            Task.Run(() => _messageReadEvent?.Invoke(this, message));
        }

        /// <inheritdoc />
        public void Disconnect()
    {
            _client.Close();
            // The event fires after the socket is closed; a server uses it to drop the client from
            // its list.
            DisconnectEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public void Dispose()
    {
            // Unlike Disconnect, this raises no DisconnectEvent.
            _networkStream?.Dispose();
            _client.Dispose();
            _readLock.Dispose();
            _writeLock.Dispose();
        }

        /// <inheritdoc />
        public async Task WriteAsync(T data)
    {
            try
            {
                // Waiting inside the try means Release in finally runs for every path that reaches
                // the write.
                await _writeLock.WaitAsync().ConfigureAwait(false);
                await _messageProcessor.WriteAsync(_networkStream, data).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Subscribers are told first, then the connection is closed, and the caller still
                // gets the original exception.
                UnhandledExceptionEvent?.Invoke(this, e);
                Disconnect();
                throw;
            }
            finally
            {
                _writeLock.Release();
            }
        }

        /// <inheritdoc />
        public Task<T> ReadAsync()
        {
            if (Config.BackgroundMessageProcess)
            {
                // A manual read would compete with the background loop for the same stream.
                throw new Exception("Can't read message manually when background message processing is active");
            }

            return ReadAsyncInner();
        }

        /// <summary>
        /// Helper method to concurrent read handling
        /// </summary>
        /// <returns></returns>
        private async Task<T> ReadAsyncInner()
    {
            try
            {
                await _readLock.WaitAsync().ConfigureAwait(false);
                var dataReceived = await _messageProcessor.ReadAsync(_networkStream).ConfigureAwait(false);
                // A null message is taken as the end of the connection: the client disconnects and
                // the null is returned to the caller.
                if (dataReceived == null)
                {
                    Disconnect();
                }

                return dataReceived;
            }
            catch (Exception)
            {
                // Any failure while reading closes the connection before the exception is
                // rethrown.
                Disconnect();
                throw;
            }
            finally
            {
                _readLock.Release();
            }
        }
    }
}
