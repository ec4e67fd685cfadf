/*
 * Frames DataUploadMessage values on a TCP stream as three parts: an 8-byte header holding two
 * Int32 lengths, the UTF-8 JSON of a DataUploadHeader, and then the raw payload. ReadAsync pulls
 * the parts in that order through Read, which can bound each read with the optional Timeout.
 * WriteAsync emits the parts in the same order. A read that returns zero bytes, including one cut
 * off by the timeout, makes ReadAsync return null instead of a message.
 */
using PelriVel;
using PelriVel.SingleApp;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Threading.Tasks;
using TcpEx;

namespace SingleAppClient
{
  public class DataUploadMessageProcessor : IMessageProcessor<DataUploadMessage>
  {
    public TimeSpan Timeout { get; }

    /// <summary>
    /// A zero TimeSpan, which is the default, means reads have no time limit.
    /// </summary>
    public DataUploadMessageProcessor(TimeSpan timeout = new TimeSpan())
    {
      Timeout = timeout;
    }

    public async Task<DataUploadMessage> ReadAsync(NetworkStreamEx networkStream)
    {
      // Bytes 0-3 hold the JSON length and bytes 4-7 the payload length, both in BitConverter's
      // host byte order. For example, 120 bytes of JSON and 1024 data bytes make a frame of 8 +
      // 120 + 1024 = 1152 bytes.
      byte[] header = new byte[8];
      int readCount = await Read(networkStream, header).ConfigureAwait(false);
      if (readCount == 0)
      {
        // connection could be broken
        return null;
      }

      int jsonLength = BitConverter.ToInt32(header, 0);
      int dataLength = BitConverter.ToInt32(header, 4);

      byte[] jsonBytes = new byte[jsonLength];
      readCount = await Read(networkStream, jsonBytes).ConfigureAwait(false);
      if (readCount == 0)
      {
        // connection could be broken
        return null;
      }

      string json = Encoding.UTF8.GetString(jsonBytes);
      var message = JsonConvert.DeserializeObject<DataUploadHeader>(json);

      // A zero payload length returns at once with an empty array, so no third read is issued.
      if (dataLength == 0)
      {
        return new DataUploadMessage(message, Array.Empty<byte>());
      }

      var data = new byte[dataLength];
      readCount = await Read(networkStream, data).ConfigureAwait(false);
      if (readCount == 0)
      {
        // connection could be broken
        return null;
      }
      return new DataUploadMessage(message, data);
    }

    public async Task<int> Read(NetworkStreamEx stream, byte[] array)
    {
      // The zero TimeSpan is the switch here: the default constructor argument selects an
      // unbounded read.
      if (Timeout == new TimeSpan())
      {
        return await TcpEx.Utils.ReadExactBytesCountAsync(stream.BaseStream, array).ConfigureAwait(false);
      }

      // Races the read against a delay. If the delay finishes first, Read returns 0, which
      // ReadAsync treats the same as a lost connection.
      Task timeoutTask = Task.Delay(Timeout);
      Task<int> readTask = TcpEx.Utils.ReadExactBytesCountAsync(stream.BaseStream, array);
      await Task.WhenAny(readTask, timeoutTask).ConfigureAwait(false);
      if (readTask.IsCompleted)
      {
        return readTask.Result;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Writes the parts ReadAsync expects, in the same order. message.Data must not be null,
    /// because its length goes into the header.
    /// </summary>
    public async Task WriteAsync(NetworkStreamEx networkStream, DataUploadMessage message)
    {
      var json = JsonConvert.SerializeObject(message.Header);
      var jsonBytes = Encoding.UTF8.GetBytes(json);

      var header = new byte[8];
      BitConverter.GetBytes(jsonBytes.Length).CopyTo(header, 0);
      BitConverter.GetBytes(message.Data.Length).CopyTo(header, 4);

      await networkStream.WriteAsync(header, 0, header.Length).ConfigureAwait(false);
      await networkStream.WriteAsync(jsonBytes, 0, jsonBytes.Length).ConfigureAwait(false);
      await networkStream.WriteAsync(message.Data, 0, message.Data.Length).ConfigureAwait(false);
    }
  }
}
