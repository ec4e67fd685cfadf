/*
 * Uploads a set of update packages using the same pull protocol as media uploads, but takes the
 * bytes from an IChunkProvider. UploadPackages sends the package list and the token in a
 * StartUpload message, then waits on a TaskCompletionSource that OnMessageRead completes. Each
 * ChunkRequest names a package through its Filename field and is answered with the provider's
 * slice of that package, so the provider has to serve every package id the device requests. A
 * StartInstallUpdate message raises StartInstallUpdateEvent with the expected install time.
 * ReportFinish, a lost connection, an unhandled exception or Disconnect completes the pending
 * task.
 */
using PelriVel;
using PelriVel.SingleApp;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using TcpEx;

namespace SingleAppClient
{
  public sealed class UpdateUploadClient : IDisposable
  {
    private readonly TcpClientEx<DataUploadMessage> _tcpClient;
    private readonly string _token;
    private readonly SslProtocols _sslProtocol;
    private readonly IChunkProvider _chunkProvider;

    private CancellationToken _cancellationToken;
    private IProgress<float> _progress;

    private TaskCompletionSource<FinishUpdateMessage> _uploadTask;

    private const int BufferSize = 1024;

    /// <summary>
    /// Raised from OnMessageRead with the device's expected install time. This message does not
    /// complete the upload task.
    /// </summary>
    public event EventHandler<TimeSpan> StartInstallUpdateEvent;

    public bool Connected => _tcpClient.Connected;

    public UpdateUploadClient(
      IChunkProvider chunkProvider,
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

      _chunkProvider = chunkProvider;
      _token = token;
      _sslProtocol = sslProtocol;
    }

    private void OnTcpClientUnhandledException(object sender, Exception e)
    {
      // Any unhandled TCP exception is handled as a lost connection: the pending upload finishes
      // with Error, and the exception details are dropped.
      OnMessageRead(this, null);
    }

    private void SendCancelledChunkResponse(string name, int index)
    {
      DataUploadMessage responseMessage = SingleAppClient.Utils.GetCancelledChunkResponse(name, index);
      _tcpClient.WriteAsync(responseMessage);
    }

    private void OnMessageRead(object sender, DataUploadMessage message)
    {
      // when message is null -> connection is lost
      if (message == null)
      {
        // SetResult throws on a task that is already completed, so the IsCompleted check is needed
        // here and again in the ReportFinish branch.
        if (_uploadTask != null && !_uploadTask.Task.IsCompleted)
        {
          var result = new FinishUpdateMessage(DataUploadResult.Error, PackageInstallResult.UnknownError, "", "Lost connection");
          _uploadTask.SetResult(result);
        }
        return;
      }

      if (message.Header.Code == DataUploadCmdCode.ChunkRequest)
      {
        var chunkMessage = JsonConvert.DeserializeObject<ChunkRequest>(message.Header.Value);

        // Unlike media uploads, chunk requests are served for whatever package name they carry,
        // without a check against a current file.
        if (_cancellationToken.IsCancellationRequested)
        {
          SendCancelledChunkResponse(chunkMessage.Filename, chunkMessage.Index);
        }
        else
        {
          // The device's percentage is scaled to the 0..1 range, e.g. 25 becomes 0.25.
          _progress?.Report(chunkMessage.Progress * 0.01f);
          SendChunk(chunkMessage.Filename, chunkMessage.Index, chunkMessage.Size);
        }
      }

      if (message.Header.Code == DataUploadCmdCode.ReportFinish)
      {
        var response = JsonConvert.DeserializeObject<FinishUpdateMessage>(message.Header.Value);
        // Progress is set to 1 for every finish report, including failed ones.
        _progress?.Report(1);
        if (_uploadTask != null && !_uploadTask.Task.IsCompleted)
        {
          _uploadTask.SetResult(response);
        }
      }

      if (message.Header.Code == DataUploadCmdCode.StartInstallUpdate)
      {
        var response = JsonConvert.DeserializeObject<StartInstallUpdateMessage>(message.Header.Value);
        StartInstallUpdateEvent?.Invoke(this, response.ExpectedInstallTime);
      }
    }

    private void SendChunk(string packageId, int index, int size)
    {
      // The offset assumes every earlier chunk had the same size. For example, index 2 with size
      // 4096 starts at 8192, and InMemoryChunkProvider shortens the final chunk.
      var offset = index * size;
      var chunk = _chunkProvider.GetChunk(packageId, offset, size);

      var message = SingleAppClient.Utils.GetChunkMessage(packageId, index, chunk);

      _tcpClient.WriteAsync(message);
    }

    private NetworkStreamEx NetworkStreamExFactory(Stream stream) => Utils.NetworkStreamExFactory(stream, BufferSize, _sslProtocol);

    public async Task<FinishUpdateMessage> UploadPackages(UpdateUploadArgs args)
    {
      // This check protects the shared _progress, _cancellationToken and _uploadTask fields. A
      // finished or never-started upload lets a new one begin.
      if (_uploadTask != null && !_uploadTask.Task.IsCompleted)
      {
        throw new Exception("Can't upload new media while current is not uploaded completely");
      }

      _uploadTask = new TaskCompletionSource<FinishUpdateMessage>();

      _progress = args.Progress;
      _cancellationToken = args.Token;

      var messageValue = new StartUploadUpdateMessage(args.Packages, _token);
      var json = JsonConvert.SerializeObject(messageValue);
      var header = new DataUploadHeader(DataUploadCmdCode.StartUpload, json);
      var message = new DataUploadMessage(header, Array.Empty<byte>());

      await _tcpClient.WriteAsync(message).ConfigureAwait(false);
      var result = await _uploadTask.Task.ConfigureAwait(false);
      _progress?.Report(1);
      return result;
    }

    public Task Connect(IPAddress address, int port)
    {
      return Connect(address, port, TimeSpan.MaxValue);
    }

    public Task Connect(IPAddress address, int port, TimeSpan timeout)
    {
      return _tcpClient.Connect(address, port, timeout, default);
    }

    public void Disconnect()
    {
      // Disconnect uses TrySetResult, unlike OnMessageRead, so calling it after the upload has
      // finished, or calling it twice, does not throw.
      FinishUpdateMessage result = new FinishUpdateMessage(DataUploadResult.Canceled, PackageInstallResult.UnknownError, "", "upload is cancelled");
      // maybe someone is awaiting upload results. So cancel him
      _uploadTask?.TrySetResult(result);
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
