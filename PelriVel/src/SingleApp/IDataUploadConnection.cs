/*
 * Disposable chunked-upload connection. GetChunk fetches a chunk by file name, index and size,
 * with a progress callback. SendMessage sends a command code, a header object and optional bytes,
 * and events signal upload start and cancellation.
 */
using System;
using System.Threading.Tasks;
using PelriVel.Downloader;

namespace PelriVel.SingleApp
{
    public interface IDataUploadConnection : IDisposable
    {
        Task<Chunk> GetChunk(string filename, int index, int size, Func<float> getProgressFunc);
        void SendMessage(DataUploadCmdCode code, object headerObject, byte[] data = null);
        event EventHandler<string> StartUploadRequestEvent;
        event EventHandler UploadCanceledEvent;
        bool ContainsTcpClient(object tcpClient);
    }
}
