/*
 * Uploads one in-memory media file over a framed TCP connection in which the device pulls the
 * data. UploadMedia stores the file bytes, the progress sink and the cancellation token in fields.
 * It then sends a StartUpload message carrying the size, the MD5 hash and the token, and waits on
 * a TaskCompletionSource. OnMessageRead answers each ChunkRequest with a slice of the stored bytes
 * and completes that source on ReportFinish. A lost connection or an unhandled exception completes
 * the source with Error, and Disconnect completes it with Canceled. Only one upload may be pending
 * per client.
 */
using PelriVel.SingleApp;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using TcpEx;

namespace SingleAppClient
{
  public sealed class MediaUploadClient : IDisposable
  {
    private readonly TcpClientEx<DataUploadMessage> _tcpClient;
    private readonly string _token;
    private readonly SslProtocols _sslProtocol;

    private string _filename;
    private byte[] _data;
    private CancellationToken _cancellationToken;
    private IProgress<float> _progress;

    /// <summary>
    /// Completed once per upload by whichever of ReportFinish, a lost connection, an unhandled
    /// exception or Disconnect comes first. Later TrySetResult calls are ignored.
    /// </summary>
    private TaskCompletionSource<FinishMediaMessage> _uploadTask;

    private const int BufferSize = 1024;

    public bool Connected => _tcpClient.Connected;

    public MediaUploadClient(
      string token,
      SslProtocols sslProtocol = SslProtocols.Tls,
      TimeSpan timeout = new TimeSpan()
    )
    {
      _tcpClient = new TcpClientEx<DataUploadMessage>(
        new DataUploadMessageProcessor(timeout),
        new TcpClientConfig(BufferSize, true, true, NetworkStreamExFactory)
      );

      _tcpClient.MessageReadEvent += OnMessageRead;
      _tcpClient.UnhandledExceptionEvent += OnTcpClientUnhandledException;

      _token = token;
      _sslProtocol = sslProtocol;
    }

    private void OnTcpClientUnhandledException(object sender, Exception e)
    {
      string message = $"Unhandled exception: {e.Message}.\n{e.StackTrace}";
      TrySetResult(DataUploadResult.Error, message);
    }

    private NetworkStreamEx NetworkStreamExFactory(Stream stream) => SingleAppClient.Utils.NetworkStreamExFactory(stream, BufferSize, _sslProtocol);

    /// <summary>
    /// The null check lets Disconnect run before any upload has started.
    /// </summary>
    private void TrySetResult(DataUploadResult result, string message)
    {
      _uploadTask?.TrySetResult(new FinishMediaMessage(result, _filename, message));
    }

    private void OnMessageRead(object sender, DataUploadMessage message)
    {
      // when message is null -> connection is lost
      if (message == null)
      {
        TrySetResult(DataUploadResult.Error, "Lost connection");
        return;
      }

      if (message.Header.Code == DataUploadCmdCode.ReportFinish)
      {
        var response = JsonConvert.DeserializeObject<FinishMediaMessage>(message.Header.Value);
        // Progress is set to 1 only when the finish report names the current file, but any finish
        // report completes the task.
        if (response.Filename == _filename)
        {
          _progress?.Report(1);
        }
        if (!_uploadTask.Task.IsCompleted)
        {
          _uploadTask.TrySetResult(response);
        }
      }

      if (message.Header.Code == DataUploadCmdCode.ChunkRequest)
      {
        var chunkMessage = JsonConvert.DeserializeObject<ChunkRequest>(message.Header.Value);

        // Cancellation is observed only here, when the device asks for the next chunk: the device
        // gets a cancelled response instead of data. The upload task stays pending until the
        // device reports finish or the connection ends.
        if (_cancellationToken.IsCancellationRequested)
        {
          SendCancelledChunkResponse(chunkMessage.Index);
        }
        else if (chunkMessage.Filename == _filename)
        {
          // The request carries a percentage, so 50 becomes 0.5.
          _progress?.Report(chunkMessage.Progress * 0.01f);
          SendChunk(chunkMessage.Index, chunkMessage.Size);
        }
      }
    }

    private void SendCancelledChunkResponse(int index)
    {
      DataUploadMessage responseMessage = SingleAppClient.Utils.GetCancelledChunkResponse(_filename, index);
      _tcpClient.WriteAsync(responseMessage);
    }

    private void SendChunk(int index, int size)
    {
      // The chunk start is the index times the requested size. For example, index 3 with size 1024
      // on 3500 bytes starts at 3072, and the size is clamped to 428 bytes.
      var offset = index * size;
      if (size > _data.Length - offset)
      {
        size = _data.Length - offset;
      }

      var chunk = new byte[size];
      Array.Copy(_data, offset, chunk, 0, size);

      var message = SingleAppClient.Utils.GetChunkMessage(_filename, index, chunk);

      _tcpClient.WriteAsync(message);
    }

    public async Task<FinishMediaMessage> UploadMedia(MediaUploadArgs args)
    {
      // The fields below are shared with OnMessageRead, so they are replaced only after any
      // previous upload has completed.
      if (_uploadTask != null && !_uploadTask.Task.IsCompleted)
      {
        throw new Exception("Can't upload new media while current is not uploaded completely");
      }

      _uploadTask = new TaskCompletionSource<FinishMediaMessage>();

      _filename = args.Name;
      _data = args.Data;
      _progress = args.Progress;
      _cancellationToken = args.Token;

      var messageValue = new StartUploadMediaMessage(_filename, args.Id, _data.Length, Utils.GetHash(_data, 0, _data.Length), _token, args.AdditionalInfo);
      var json = JsonConvert.SerializeObject(messageValue);
      var header = new DataUploadHeader(DataUploadCmdCode.StartUpload, json);
      var message = new DataUploadMessage(header, Array.Empty<byte>());

      // The device drives the rest of the transfer through OnMessageRead, and this await resumes
      // only once _uploadTask completes.
      await _tcpClient.WriteAsync(message).ConfigureAwait(false);
      var result = await _uploadTask.Task.ConfigureAwait(false);
      _progress?.Report(1);
      return result;
    }

    public Task Connect(IPAddress address, int port)
    {
      // When no timeout is given, TimeSpan.MaxValue is passed as the connect wait.
      return Connect(address, port, TimeSpan.MaxValue);
    }

    public Task Connect(IPAddress address, int port, TimeSpan timeout)
    {
      return _tcpClient.Connect(address, port, timeout, default);
    }

    public void Disconnect()
    {
      // Completes any pending upload as Canceled before the socket closes, so a caller awaiting
      // UploadMedia is released rather than left waiting.
      TrySetResult(DataUploadResult.Canceled, "Client is disconneting, upload is cancelled");
      _tcpClient.Disconnect();
    }

    public void Dispose()
    {
      Disconnect();
      _tcpClient.Dispose();
      GC.SuppressFinalize(this);
    }
  }
}
