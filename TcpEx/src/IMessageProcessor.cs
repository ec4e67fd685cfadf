using System.Threading.Tasks;

namespace TcpEx
{
    /// <summary>
    /// Message processor interface
    /// </summary>
    /// <typeparam name="T">Network message type</typeparam>
    public interface IMessageProcessor<T>
    {
        /// <summary>
        /// Write message
        /// </summary>
        /// <param name="networkStream"><see cref="NetworkStreamEx"/></param>
        /// <param name="data">Message to write</param>
        Task WriteAsync(NetworkStreamEx networkStream, T data);

        /// <summary>
        /// Read message
        /// </summary>
        /// <param name="networkStream"><see cref="NetworkStreamEx"/></param>
        /// <returns>Received message - <see langword="null"/> if connection was closed</returns>
        Task<T> ReadAsync(NetworkStreamEx networkStream);
    }
}
