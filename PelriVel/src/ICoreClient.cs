/*
 * A core peer that accepts a raw byte array to send.
 */
namespace PelriVel
{
    public interface ICoreClient
    {
        void Send(byte[] bytes);
    }
}
