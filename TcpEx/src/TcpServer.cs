using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TcpEx
{
    /// <summary>
    /// TCP server
    /// </summary>
    public class TcpServer<T> : ITcpServer<T>
    {
        /// <summary>
        /// TCP listener
        /// </summary>
        private TcpListener _tcpListener;

        /// <summary>
        /// Connected clients
        /// </summary>
        private List<ITcpClient<T>> _clients;

        private readonly object _clientsLock = new object();

        /// <summary>
        /// Message processor factory
        /// </summary>
        private readonly Func<IMessageProcessor<T>> _processorFactory;

        /// <summary>
        /// Connect event
        /// </summary>
        public event EventHandler<ITcpClient<T>> ConnectEvent;

        /// <summary>
        /// Disconnect event
        /// </summary>
        public event EventHandler<ITcpClient<T>> DisconnectEvent;

        /// <summary>
        /// Start event
        /// </summary>
        public event EventHandler StartEvent;

        /// <summary>
        /// On stop event
        /// </summary>
        public event EventHandler StopEvent;

        /// <summary>
        /// Unhandled exception event
        /// </summary>
        public event EventHandler<Exception> UnhandledExceptionEvent;

        /// <summary>
        /// Message read event
        /// </summary>
        public event EventHandler<T> ClientMessageReadEvent;

        /// <inheritdoc />
        public bool IsWorking { get; private set; }

        /// <summary>
        /// Working address
        /// </summary>
        public IPAddress Address { get; private set; }

        /// <summary>
        /// Working port
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Config
        /// </summary>
        public TcpClientConfig Config { get; }

        /// <summary>
        /// Connected clients
        /// </summary>
        public IReadOnlyList<ITcpClient<T>> Clients => _clients;

    /// <param name="processorFactory">Factory that will be used to create message processors for each TCP client</param>
    /// <param name="config"><see cref="TcpClientConfig"/></param>
    public TcpServer(Func<IMessageProcessor<T>> processorFactory, TcpClientConfig config)
    {
            Config = config;
            if (Config.BufferSize <= 0)
            {
                throw new ArgumentException($"{nameof(TcpClientConfig.BufferSize)} shoud be positive");
            }

            IsWorking = false;
            _processorFactory = processorFactory ?? throw new NullReferenceException(nameof(processorFactory));
            _clients = new List<ITcpClient<T>>();
        }

        /// <inheritdoc />
        public void Start(IPAddress address, int port)
        {
            if (IsWorking)
            {
                return;
            }

            _tcpListener = new TcpListener(address, port);
            IsWorking = true;
            Address = address;

            _tcpListener.Start();
            var localEndPoint = (IPEndPoint)_tcpListener.LocalEndpoint;
            Port = localEndPoint.Port;

            //Task.Run can't be used for long-running task
            Task.Factory.StartNew(AcceptClientLoop, TaskCreationOptions.LongRunning);

            StartEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc />
        public void Stop()
        {
            if (!IsWorking)
            {
                return;
            }

            IsWorking = false;
            _tcpListener.Stop();

            foreach (var client in Clients)
            {
                client.Dispose();
            }

            StopEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Cycle to accept new connections
        /// </summary>
        private async Task AcceptClientLoop()
    {
            while (IsWorking)
            {
                try
                {
                    var newClient = await _tcpListener.AcceptTcpClientAsync().ConfigureAwait(false);

                    var messageProcessor = _processorFactory();
                    var tcpClient = new TcpClientEx<T>(messageProcessor, Config, newClient);

                    AddClient(tcpClient);
                    tcpClient.StartReading();
                }
                catch (Exception e)
                {
                    Stop();
                    UnhandledExceptionEvent?.Invoke(this, e);
                    break;
                }
            }
        }

        /// <summary>
        /// Process new connected client helper
        /// </summary>
        private void AddClient(ITcpClient<T> client)
        {
            if (Config.BackgroundMessageProcess)
            {
                client.MessageReadEvent += OnClientMessageRead;
            }
            client.DisconnectEvent += OnClientDisconnect;

            //Save new client
            lock (_clientsLock)
            {
                var newClients = new List<ITcpClient<T>>(_clients.Count + 1);
                newClients.AddRange(_clients);
                newClients.Add(client);
                _clients = newClients;
            }

            ConnectEvent?.Invoke(this, client);
        }

        private void RemoveClient(ITcpClient<T> client)
    {
            if (Config.BackgroundMessageProcess)
            {
                client.MessageReadEvent -= OnClientMessageRead;
            }
            client.DisconnectEvent -= OnClientDisconnect;

            lock (_clientsLock)
            {
                if (_clients.Contains(client))
                {
                    //Save new client
                    var newClients = new List<ITcpClient<T>>(_clients);
                    newClients.Remove(client);
                    _clients = newClients;
                }
            }
        }

        /// <summary>
        /// Processing disconnect event, remove client from server
        /// </summary>
        private void OnClientDisconnect(object sender, EventArgs e)
        {
            var tcpClient = sender as ITcpClient<T>;

            RemoveClient(tcpClient);
            DisconnectEvent?.Invoke(this, tcpClient);
        }

        /// <summary>
        /// Message read event propagate
        /// </summary>
        private void OnClientMessageRead(object sender, T message)
        {
            ClientMessageReadEvent?.Invoke(sender, message);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Stop();
            GC.SuppressFinalize(this);
        }
    }
}
