/*
 * Returns a byte chunk of a package, selected by package id, offset and count.
 */
namespace PelriVel.SingleApp
{
    public interface IChunkProvider
    {
        byte[] GetChunk(string packageId, int offset, int count);
    }
}
