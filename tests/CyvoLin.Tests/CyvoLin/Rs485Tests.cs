using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace CyvoLin.Tests
{
    [Collection("CyvoLin")]
    public class Rs485Tests
    {
        private readonly CyvoLinRun run;

        public Rs485Tests(CyvoLinRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// A flashed device on RS485 algorithm MS (so RS485_2) names itself to its engine at start:
        /// the command goes out framed with its CRC; the engine's first answer, its CRC broken, is
        /// refused and the command sent again; the second answer is taken.
        /// </summary>
        [Fact]
        public void NamesItselfToTheEngineOverTheBus()
        {
            using (var device = new FlashedDeviceTests.FlashedDevice(run, "MS"))
            {
                string logFile = Path.Combine(device.Folder, "cyvolin.log");
                string log = "";
                for (int i = 0; i < 120 && !log.Contains("485 interface enable"); i++)
                {
                    Thread.Sleep(500);
                    log = File.Exists(logFile) ? File.ReadAllText(logFile) : "";
                }

                Assert.Contains("485 interface enable = 0 SpeedPic = 128", log);
                string[] names = File.ReadAllLines(Path.Combine(device.Folder, "rs485.log")).Where(line => line.StartsWith("in 0100")).ToArray();
                Assert.Equal(2, names.Length);
                foreach (byte[] frame in names.Select(line => RS232.StringToByteArray(line.Substring(3))))
                {
                    Assert.Equal(1000001u, BitConverter.ToUInt32(frame, 4));
                    Assert.Equal(Crc16.ComputeChecksum(frame.Take(frame.Length - 2).ToArray()), BitConverter.ToUInt16(frame, frame.Length - 2));
                }
            }
        }
    }
}
