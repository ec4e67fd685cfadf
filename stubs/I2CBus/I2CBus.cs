// Stand-in for the I2C bus library of the display board (not served), written from its callers
// (CyvoLin's I2C_Display). The "device" is a register file: bytes 0-255 are the board's
// registers as read, bytes 256-262 its DNA. Writes are stored, except the board's commands:
// register 3 (refresh, standby, ...) is a command register whose read value is the board's
// status, register 13 selects a DNA byte (0-6) or checks the loaded key (7; the stand-in holds
// no key and answers 0), and register 0x82 takes the key's bytes.
using System;
using System.IO;

namespace I2C_LIB
{
    public class I2CBus : IDisposable
    {
        private const int DnaOffset = 256;
        private FileStream Device;

        /// <summary>
        /// -1 when the bus device does not exist.
        /// </summary>
        public int busHandle = -1;

        public static I2CBus Open(string busPath)
        {
            I2CBus bus = new I2CBus();
            if (File.Exists(busPath))
            {
                bus.Device = new FileStream(busPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                bus.busHandle = 1;
            }
            return bus;
        }

        public byte[] ReadBytes(int address, int register, int count)
        {
            byte[] data = new byte[count];
            Device.Seek(register, SeekOrigin.Begin);
            Device.Read(data, 0, count);
            return data;
        }

        public void WriteByte(int address, int register, byte data)
        {
            WriteBytes(address, register, new byte[] { data });
        }

        public void WriteBytes(int address, int register, byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                int reg = register + i;
                byte value = data[i];
                if (reg == 3 || reg == 0x82)
                {
                    continue;
                }
                if (reg == 13 && value <= 7)
                {
                    value = 0;
                    if (data[i] < 7)
                    {
                        Device.Seek(DnaOffset + data[i], SeekOrigin.Begin);
                        value = (byte)Device.ReadByte();
                    }
                }
                Device.Seek(reg, SeekOrigin.Begin);
                Device.WriteByte(value);
            }
            Device.Flush();
        }

        public void Dispose()
        {
            if (Device != null)
            {
                Device.Dispose();
            }
        }
    }
}
