// Stand-in for the ArtNet library's ArtNet.Crm (not served), written from its callers:
// accepts ArtDmx packets of one universe that come in sequence.
using PelriVel.ArtNet;

namespace ArtNet.Crm
{
    public sealed class PacketValidator : IPacketValidator
    {
        public int Universe { get; }

        public PacketValidator(int universe)
        {
            Universe = universe;
        }

        /// <summary>
        /// Sequence 0 means the sender does not number its packets. Otherwise a packet must be
        /// ahead of the last accepted one by less than half the byte range, counting the wrap from
        /// 255 to 1; a repeated or older packet is dropped.
        /// </summary>
        public bool IsPacketValid(int? previousSequenceNumber, IArtNetDmxPacket packet)
        {
            if (packet.Universe != Universe)
            {
                return false;
            }

            if (previousSequenceNumber == null || previousSequenceNumber == 0 || packet.Sequence == 0)
            {
                return true;
            }

            var step = (byte)(packet.Sequence - previousSequenceNumber.Value);
            return step > 0 && step < 128;
        }
    }
}
