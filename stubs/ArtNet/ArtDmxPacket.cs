// Stand-in for the ArtNet library's ArtNet.Sockets (not served), written from its callers:
// the ArtDmx packet ("Art-Net\0", OpCode 0x5000) as the Art-Net protocol lays it out.
using System;
using System.Text;
using PelriVel.ArtNet;

namespace ArtNet.Sockets
{
    public sealed class ArtDmxPacket : IArtNetDmxPacket
    {
        public const string Id = "Art-Net\0";
        public const short DmxOpCode = 0x5000;
        private const int HeaderLength = 18;

        public byte Sequence { get; }

        public short Version { get; }

        public short Universe { get; }

        public byte[] DmxData { get; }

        public ArtDmxPacket(byte sequence, short version, short universe, byte[] dmxData)
        {
            Sequence = sequence;
            Version = version;
            Universe = universe;
            DmxData = dmxData;
        }

        /// <summary>
        /// Gives null for anything that is not an ArtDmx packet.
        /// </summary>
        public static ArtDmxPacket Parse(byte[] buffer)
        {
            if (buffer.Length < HeaderLength || Encoding.ASCII.GetString(buffer, 0, 8) != Id)
            {
                return null;
            }

            // The OpCode is little-endian, the version and the data length big-endian.
            var opCode = (short)(buffer[8] | buffer[9] << 8);
            if (opCode != DmxOpCode)
            {
                return null;
            }

            var version = (short)(buffer[10] << 8 | buffer[11]);
            var sequence = buffer[12];
            var universe = (short)(buffer[14] | buffer[15] << 8);
            var length = Math.Min(buffer[16] << 8 | buffer[17], buffer.Length - HeaderLength);
            var data = new byte[length];
            Array.Copy(buffer, HeaderLength, data, 0, length);
            return new ArtDmxPacket(sequence, version, universe, data);
        }

        public byte[] ToArray()
        {
            var buffer = new byte[HeaderLength + DmxData.Length];
            Encoding.ASCII.GetBytes(Id).CopyTo(buffer, 0);
            buffer[8] = DmxOpCode & 0xFF;
            buffer[9] = DmxOpCode >> 8;
            buffer[10] = (byte)(Version >> 8);
            buffer[11] = (byte)Version;
            buffer[12] = Sequence;
            buffer[14] = (byte)Universe;
            buffer[15] = (byte)(Universe >> 8);
            buffer[16] = (byte)(DmxData.Length >> 8);
            buffer[17] = (byte)DmxData.Length;
            DmxData.CopyTo(buffer, HeaderLength);
            return buffer;
        }
    }
}
