using System;
using System.Collections.Immutable;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Downloader;
using PelriVel.Services;
using PelriVel.SingleApp;
using SingleAppClient;
using TcpEx;
using EventHandler = System.EventHandler;

namespace SingleAppService
{
    /// <summary>
    /// This class implements a tcp server which opens a specific port and listens to all client requests on this port.
    /// It holds destinct connections - one for each client. A connecion contains a TcpClient and a RequestHandler.
    /// Each connection sends requests to the svn downloader process and waits for corresponding responses until timeout.
    /// The download response messages are serialized and sent back to the connection.
    /// <br/>
    /// A ssl stream can be optionally used for each connection.
    /// </summary>
    public abstract class DataUploadServer : Service, IDataUploadServer
    {
        public int Port { get; private set; }
        public TimeSpan RequestTimeout { get; }
        public IPAddress Address { get; }
        public IDownloadManager DownloadManager { get; }
        public IDownloader Downloader { get; }
        public ITokenHandler TokenHandler { get; }
        private readonly TcpServer<DataUploadMessage> _tcpServer;
        private readonly SslProtocols _sslProtocol;
        private readonly X509Certificate _certificate;
        private readonly int _minChunkSizeKb;
        private readonly int _maxChunkSizeKb;
        private readonly int _defaultChunkCount;
        /// <summary>
        /// Always replaced as a whole list under _lockObject. Lookups read the current snapshot
        /// without locking.
        /// </summary>
        private ImmutableList<DataUploadConnection> _connections;
        private readonly object _lockObject = new object();
        private const int BufferSize = 1024;

        /// <summary>
        /// Gets the event which must be triggered when a svn download request has been canceled.
        /// </summary>
        protected abstract void OnUploadCanceled(object sender, EventArgs e);
        /// <summary>
        /// Gets the event which must be triggered when a svn download request has been started.
        /// </summary>
        protected abstract void OnStartDownloadRequest(object sender, string json);

        protected DataUploadServer(DataUploadServerConfig config, ITokenHandler tokenHandler, IDownloadManager downloadManager,
            IDownloader downloader, X509Certificate certificate, int port)
            : base(nameof(DataUploadServer), TimeSpan.MaxValue)
        {
            // IPAddress.Parse throws FormatException for an invalid configured address.
            Address = IPAddress.Parse(config.Address);
            Port = port;
            RequestTimeout = config.RequestTimeout;
            _sslProtocol = config.SslProtocol;
            _minChunkSizeKb = config.MinChunkSizeKb;
            _maxChunkSizeKb = config.MaxChunkSizeKb;
            _defaultChunkCount = config.DefaultChunkCount;

            var clientConfig = new TcpClientConfig(BufferSize, true, true, NetworkStreamExFactory);
            _tcpServer = new TcpServer<DataUploadMessage>(() => new DataUploadMessageProcessor(), clientConfig);
            _tcpServer.ConnectEvent += OnClientConnected;
            _tcpServer.DisconnectEvent += OnClientDisconnected;
            _tcpServer.UnhandledExceptionEvent += OnTcpServerUnhandledException;

            _connections = ImmutableList<DataUploadConnection>.Empty;
            DownloadManager = downloadManager;
            Downloader = downloader;
            TokenHandler = tokenHandler;
            _certificate = certificate;
        }

        private void OnTcpServerUnhandledException(object sender, Exception ex)
        {
            switch (ex)
            {
                // Raised once the server has been stopped, so this must not trigger a restart.
                case ObjectDisposedException _:
                    // server has been stopped
                    break;

                case AuthenticationException _:
                    // fallback error, should be handled in NetworkStreamExFactory
                    break;

                // Any other error restarts the listener. Start runs on a separate task rather than
                // inside the tcp server's own error callback.
                default:
                    Logger.Info($"Unhandled tcp server error, restarting it: {ex.Message}");
                    Stop();
                    Task.Run(Start);
                    break;
            }
        }

        private NetworkStreamEx NetworkStreamExFactory(Stream stream)
        {
            if (_sslProtocol == SslProtocols.None)
            {
                return new NetworkStreamEx(stream, BufferSize);
            }

            var sslStream = new SslStream(stream);
            try
            {
                // No client certificate is required and revocation is not checked. A failed
                // handshake throws and ends this connection only.
                sslStream.AuthenticateAsServer(_certificate, false, _sslProtocol, false);
                return new NetworkStreamEx(sslStream, BufferSize);
            }
            catch (Exception ex)
            {
                Logger.Warn($"Data upload connection error: {ex.Message}");
                // The single-argument SslStream does not leave the inner stream open, so closing
                // it also closes the client stream before the error is rethrown.
                sslStream.Close();
                throw;
            }
        }

        private void OnClientDisconnected(object sender, ITcpClient<DataUploadMessage> client)
        {
            // Handlers are detached before disposal so the connection raises no further events
            // into this server.
            var connection = _connections.Find(c => c.ContainsTcpClient(client));
            connection.StartUploadRequestEvent -= OnStartDownloadRequest;
            connection.UploadCanceledEvent -= OnUploadCanceled;

            lock (_lockObject)
            {
                _connections = _connections.Remove(connection);
            }

            connection.Dispose();
        }

        private void OnClientConnected(object sender, ITcpClient<DataUploadMessage> client)
        {
            var requestHandler = new RequestHandler<string, Chunk>(RequestTimeout);
            var connection = new DataUploadConnection(client, requestHandler);
            // Events are subscribed before the connection is published to the list.
            connection.StartUploadRequestEvent += OnStartDownloadRequest;
            connection.UploadCanceledEvent += OnUploadCanceled;

            lock (_lockObject)
            {
                _connections = _connections.Add(connection);
            }
        }

        /// <summary>
        /// Converts a ResponseResult to an DataUploadResult.
        /// </summary>
        /// <param name="result">The ResponseResult that needs to be converted.</param>
        /// <returns>Returns the ResponseResult as a DataUploadResult.</returns>
        protected static DataUploadResult GetDataUploadResult(ResponseResult result)
        {
            switch (result)
            {
                case ResponseResult.Ok:
                    return DataUploadResult.Ok;
                case ResponseResult.Error:
                    return DataUploadResult.Error;
                case ResponseResult.Canceled:
                    return DataUploadResult.Canceled;
                // Unknown values are logged and treated as a failure rather than thrown.
                default:
                    Logger.Warn($"Unkwown {nameof(ResponseResult)} value: {result} to convert to {nameof(DataUploadResult)}");
                    return DataUploadResult.Error;
            }
        }

        /// <summary>
        /// Calculates the chunk size, used to load the file to chunks for the selected response. It chunks it in equal parts, with a
        /// calculated defaul chunk size. If the chunk size is less or greater than the min and max chunk size values, the given min
        /// or max chunk size is used for the chunk size.
        /// </summary>
        /// <param name="totalRequestSize">The size of the requested item, in bytes.</param>
        /// <returns>Returns the chunk size, depending on the settings.</returns>
        protected int GetChunkSize(int totalRequestSize)
        {
            // Converts bytes to whole KB, spreads them over the default chunk count and clamps the
            // result, with integer division truncating at each step. For example, 10,485,760 bytes
            // gives 10240 KB; with 10 chunks that is 1024 KB, which becomes 512 if the maximum is
            // 512. A file under 1 KB yields 0 and so the minimum, and a chunk count of zero throws
            // DivideByZeroException.
            var chunkSize = totalRequestSize / BufferSize;
            var calculatedChunkSize = chunkSize / _defaultChunkCount;

            // The minimum is checked first, so if it exceeds the maximum, the minimum wins.
            if (calculatedChunkSize < _minChunkSizeKb)
            {
                return _minChunkSizeKb;
            }

            if (calculatedChunkSize > _maxChunkSizeKb)
            {
                return _maxChunkSizeKb;
            }

            return calculatedChunkSize;
        }

        protected override Task OnStart()
        {
            _tcpServer.Start(Address, Port);
            // Port is read back after starting, so it holds the value the tcp server reports,
            // which may differ from the one passed in.
            Port = _tcpServer.Port;
            return Task.CompletedTask;
        }

        protected override void OnStop() => _tcpServer.Stop();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The server is stopped before the tcp server is disposed.
            Stop();
            _tcpServer.Dispose();
        }
    }
}
