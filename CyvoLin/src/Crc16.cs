namespace CyvoLin
{
    /// <summary>
    /// CRC-16 (polynomial 0xA001, initial value 0) of the RS485 frames.
    /// </summary>
    public static class Crc16
    {
        /// <summary>
        /// 0xA001 is 0x8005 with its bits reversed, so bits are processed least significant first.
        /// </summary>
        const ushort polynomial = 0xA001;
        static readonly ushort[] table = new ushort[256];

        /// <summary>
        /// Each table entry is the CRC of one byte value, so the checksum loop needs one lookup per
        /// byte.
        /// </summary>
        static Crc16()
        {
            for (ushort i = 0; i < table.Length; ++i)
            {
                ushort value = 0;
                ushort temp = i;
                for (byte j = 0; j < 8; ++j)
                {
                    if (((value ^ temp) & 0x0001) != 0)
                    {
                        value = (ushort)((value >> 1) ^ polynomial);
                    }
                    else
                    {
                        value >>= 1;
                    }
                    temp >>= 1;
                }
                table[i] = value;
            }
        }

        public static ushort ComputeChecksum(byte[] bytes)
        {
            // Starts at 0 and has no final XOR, so an empty array returns 0.
            ushort crc = 0;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The low byte of the running CRC, XORed with the input byte, picks the table
                // entry.
                byte index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ table[index]);
            }
            return crc;
        }
    }
}
