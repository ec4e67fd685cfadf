/*
 * Judges a DMX packet valid or not, given the previous sequence number, which may be null.
 */
namespace PelriVel.ArtNet
{
    public interface IPacketValidator
    {
        bool IsPacketValid(int? previousSequenceNumber, IArtNetDmxPacket packet);
    }
}
