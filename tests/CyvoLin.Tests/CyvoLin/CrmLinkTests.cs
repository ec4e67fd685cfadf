using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CyvoLin.Tests
{
    /// <summary>
    /// CyvoLin's jobs driven by the CRM service (the test) over PortServis, on the devices' stand-ins.
    /// </summary>
    [Collection("CyvoLin")]
    public class CrmLinkTests
    {
        private readonly CyvoLinRun run;

        public CrmLinkTests(CyvoLinRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// The angle goes to the display board as the sector for that angle (registers 5-6) and is
        /// reported back.
        /// </summary>
        [Fact]
        public void TurnsTheScreenThroughTheDisplayBoard()
        {
            run.SendCrm(4020, "30");

            Assert.Equal("OK", (string)run.NextCrmMessage(4020)["value"]);
            byte[] registers = File.ReadAllBytes(Path.Combine(run.Folder, "i2c"));
            Assert.Equal(568, registers[5] * 256 + registers[6]);
            run.SendCrm(4019, "");
            Assert.Equal("30", (string)run.NextCrmMessage(4019)["value"]);
        }

        /// <summary>
        /// The media scan probed the clip with ffprobe and recorded it; it has no signature, so it
        /// is not marked signed. (Until the start has finished, the request goes unanswered.)
        /// </summary>
        [Fact]
        public void ReportsTheScannedMediaAsUnsigned()
        {
            string clip = "";
            for (int i = 0; i < 30 && !clip.StartsWith("clip.mp4;1;"); i++)
            {
                run.SendCrm(4039, "");
                try
                {
                    clip = ((string)run.NextCrmMessage(4039, 1000)["value"]).Split('\n').First();
                }
                catch (TimeoutException)
                {
                }
            }

            string[] fields = clip.Split(';');
            Assert.Equal("1", fields[1]);
            Assert.Equal(new FileInfo(Path.Combine(run.Folder, "media", "clip.mp4")).Length.ToString(), fields[2]);
            Assert.Equal("False", fields[4]);
            Assert.Equal("yuv420p", fields[5]);
        }

        /// <summary>
        /// Not activated, the device stays in registration mode and says so.
        /// </summary>
        [Fact]
        public void AnswersThatItIsNotActivated()
        {
            run.SendCrm(4032, "");
            Assert.Equal("False", (string)run.NextCrmMessage(4032)["value"]);
            run.SendCrm(4030, "");
            Assert.Equal("4;False", (string)run.NextCrmMessage(4030)["value"]);
        }
    }
}
