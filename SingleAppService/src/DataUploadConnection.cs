/*
 * Carries the upload protocol over a TCP client that exchanges DataUploadMessage values, each a
 * JSON header with a byte payload. GetChunk sends a chunk request and awaits a handler registered
 * under a "filename_index" key. OnMessageRead completes that handler when the matching chunk
 * response arrives. Start-upload messages are raised as StartUploadRequestEvent with their raw
 * JSON, and a response flagged as canceled also raises UploadCanceledEvent.
 */
using System;
using System.Threading.Tasks;

using PelriVel;
using PelriVel.Downloader;
using PelriVel.SingleApp;

using Newtonsoft.Json;

using TcpEx;

namespace SingleAppService
{
    public sealed class DataUploadConnection : IDataUploadConnection
    {
        private readonly IRequestHandler<string, Chunk> _requestHandler;

        public event EventHandler<string> StartUploadRequestEvent;

        public event EventHandler UploadCanceledEvent;

        public int Port { get; }

        internal ITcpClient<DataUploadMessage> TcpClient { get; }

        public DataUploadConnection(
            ITcpClient<DataUploadMessage> client,
            IRequestHandler<string, Chunk> requestHandler)
        {
            TcpClient = client;
            // Subscribing here means responses are routed from the moment the connection is built.
            TcpClient.MessageReadEvent += OnMessageRead;
            _requestHandler = requestHandler;
        }

        /// <summary>
        /// Requests and responses must build the same key, for example "clip.mp4_3" for chunk 3 of
        /// clip.mp4.
        /// </summary>
        private static string GetMessageHandlerKey(string filename, int chunkIndex) => $"{filename}_{chunkIndex}";

        private void OnMessageRead(object sender, DataUploadMessage message)
        {
            if (message.Header.Code == DataUploadCmdCode.ChunkResponse)
            {
                var response = JsonConvert.DeserializeObject<ChunkResponse>(message.Header.Value);
                if (response.Canceled)
                {
                    // The chunk from a canceled response is still passed to the request handler
                    // after this event, so the waiting GetChunk call is completed either way.
                    UploadCanceledEvent?.Invoke(this, EventArgs.Empty);
                }

                var chunk = new Chunk(message.Data, response.Hash);
                var messageKey = GetMessageHandlerKey(response.Filename, response.Index);
                _requestHandler.HandleResponse(messageKey, chunk);
            }
            else if (message.Header.Code == DataUploadCmdCode.StartUpload)
            {
                StartUploadRequestEvent?.Invoke(this, message.Header.Value);
            }
            else
            {
                // Any other command code is only logged and otherwise ignored.
                Logger.Warn($"Unkwown media upload request: {message.Header.Code}");
            }
        }

        public void SendMessage(DataUploadCmdCode code, object headerObject, byte[] data = null)
        {
            // A null payload is replaced with an empty array, so every message carries a data
            // array.
            var message = GetMessage(code, headerObject, data ?? Array.Empty<byte>());
            // The write is not awaited, so this method returns before the message is sent.
            TcpClient.WriteAsync(message);
        }

        private DataUploadMessage GetMessage(DataUploadCmdCode code, object headerObject, byte[] data)
        {
            var value = Utilities.SerializeJson(headerObject);
            var header = new DataUploadHeader(code, value);
            var message = new DataUploadMessage(header, data);
            return message;
        }

        public async Task<Chunk> GetChunk(string filename, int index, int size, Func<float> getProgressFunc)
        {
            // Progress is sent as a whole percentage; 0.375 becomes 37 because the cast truncates.
            var intProgress = (int)(100 * getProgressFunc());
            var header = new ChunkRequest(filename, index, size, intProgress);
            var message = GetMessage(DataUploadCmdCode.ChunkRequest, header, Array.Empty<byte>());
            // The handler is created before the write, so a reply read right after the write still
            // finds a handler waiting under its key.
            var task = _requestHandler.CreateResponseHandler(GetMessageHandlerKey(filename, index));
            await TcpClient.WriteAsync(message).ConfigureAwait(false);
            return await task.ConfigureAwait(false);
        }

        public void Dispose()
        {
            _requestHandler.Dispose();
            TcpClient.Dispose();
        }

        /// <summary>
        /// Matches by reference only, so an equal but distinct client object does not match.
        /// </summary>
        public bool ContainsTcpClient(object tcpClient) => ReferenceEquals(TcpClient, tcpClient);
    }
}
