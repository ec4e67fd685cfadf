/*
 * Helpers shared by both upload clients. They build the network stream, optionally wrapped in TLS,
 * and form chunk and cancelled-chunk response messages. They also hash byte ranges with MD5 for
 * the start and chunk messages.
 */
using PelriVel;
using PelriVel.SingleApp;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using TcpEx;

namespace SingleAppClient
{
  public static class Utils
  {
    public static NetworkStreamEx NetworkStreamExFactory(Stream stream, int bufferSize, SslProtocols sslProtocol)
    {
      NetworkStreamEx networkStream;
      // SslProtocols.None selects a plain stream. Any other value wraps the stream in an SslStream
      // and completes the client handshake synchronously before returning.
      if (sslProtocol != SslProtocols.None)
      {
        var sslStream = new SslStream(stream, false, (s, cert, chain, errors) => true);
        try
        {
          sslStream.AuthenticateAsClient("", new X509CertificateCollection(), sslProtocol, false);
          networkStream = new NetworkStreamEx(sslStream, bufferSize);
        }
        catch (Exception e)
        {
          Logger.Warn(e);
          sslStream.Close();
          throw;
        }
      }
      else
      {
        networkStream = new NetworkStreamEx(stream, bufferSize);
      }

      return networkStream;
    }

    public static DataUploadMessage GetChunkMessage(string filename, int index, byte[] chunk)
    {
      // The hash covers exactly the payload bytes sent with it. This message differs from
      // GetCancelledChunkResponse only in the hash, the payload and the last argument, false here
      // versus true there.
      string hash = GetHash(chunk, 0, chunk.Length);
      var chunkResponse = new ChunkResponse(filename, index, hash, false);
      string jsonString = JsonConvert.SerializeObject(chunkResponse);
      var headerResponse = new DataUploadHeader(DataUploadCmdCode.ChunkResponse, jsonString);

      return new DataUploadMessage(headerResponse, chunk);
    }

    public static DataUploadMessage GetCancelledChunkResponse(string filename, int index)
    {
      // The hash and the payload are both empty. The true argument is what marks this response as
      // a cancellation rather than a normal chunk.
      var chunkResponse = new ChunkResponse(filename, index, "", true);
      string jsonString = JsonConvert.SerializeObject(chunkResponse);
      var headerResponse = new DataUploadHeader(DataUploadCmdCode.ChunkResponse, jsonString);

      return new DataUploadMessage(headerResponse, Array.Empty<byte>());
    }

    public static string GetHash(byte[] data, int offset, int length)
    {
      // A new MD5 instance is created per call and disposed afterwards. It hashes only the length
      // bytes starting at offset.
      using (var md5 = MD5.Create())
      {
        var hashBytes = md5.ComputeHash(data, offset, length);
        return PelriVel.Utilities.GetHexHash(hashBytes);
      }
    }
  }
}
