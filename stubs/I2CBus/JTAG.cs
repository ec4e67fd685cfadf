// Stand-in for the JTAG programmer of the display board's FPGA (not served), written from its
// callers (CyvoLin's I2C_Display): Write plays an .xsvf file into the FPGA and returns 0 on
// success. The stand-in reads the whole file and fails (1) when it is missing or empty.
using System;
using System.IO;

namespace I2C_LIB
{
    public class JTAG : IDisposable
    {
        public int Write(string xsvfFile)
        {
            try
            {
                byte[] xsvf = File.ReadAllBytes(xsvfFile);
                Console.WriteLine("JTAG: " + xsvf.Length + " bytes written from " + xsvfFile);
                return xsvf.Length > 0 ? 0 : 1;
            }
            catch
            {
                return 1;
            }
        }

        public void Dispose()
        {
        }
    }
}
