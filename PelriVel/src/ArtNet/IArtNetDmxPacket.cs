/*
 * Read-only view of a DMX packet: a sequence byte, version, universe and the raw channel bytes.
 */
namespace PelriVel.ArtNet
{
    public interface IArtNetDmxPacket
    {
        byte Sequence { get; }

        short Version { get; }

        short Universe { get; }

        byte[] DmxData { get; }
    }
}
