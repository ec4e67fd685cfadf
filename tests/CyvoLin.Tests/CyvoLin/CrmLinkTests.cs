using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json.Linq;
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
        /// reported back; screen off and on clear and set the display's enable bit (register 4,
        /// bit 1).
        /// </summary>
        [Fact]
        public void TurnsTheScreenThroughTheDisplayBoard()
        {
            if (run.PassedInView(typeof(CrmLinkTests)))
            {
                return;
            }

            run.SendCrm(4020, "30");

            Assert.Equal("OK", (string)run.NextCrmMessage(4020)["value"]);
            byte[] registers = File.ReadAllBytes(Path.Combine(run.Folder, "i2c"));
            Assert.Equal(568, registers[5] * 256 + registers[6]);
            run.SendCrm(4019, "");
            Assert.Equal("30", (string)run.NextCrmMessage(4019)["value"]);

            run.SendCrm(4011, "");
            Assert.True(Register4Becomes(0));
            run.SendCrm(4010, "");
            Assert.True(Register4Becomes(2));
        }

        /// <summary>
        /// A status screen from the CRM service is played alone, with the not-activated notice
        /// after it; so is the logo screen, and the playlist then answered is that notice (1).
        /// </summary>
        [Fact]
        public void ShowsTheStatusScreens()
        {
            if (run.PassedInView(typeof(CrmLinkTests)))
            {
                return;
            }

            foreach (string notice in new[] { "ErrorInternetConnect.mp4", "NotRegistered.mp4" })
            {
                File.Copy(Path.Combine(run.Folder, "media", "clip.mp4"), Path.Combine(run.Folder, "logo", notice), true);
            }

            run.SendCrm(4003, "");
            Assert.Equal("clear", run.NextPlayerCommand("clear"));
            Assert.EndsWith("logo/ErrorInternetConnect.mp4", run.NextPlayerCommand("add "));
            Assert.EndsWith("logo/NotRegistered.mp4", run.NextPlayerCommand("add "));
            Assert.Equal("goto 1", run.NextPlayerCommand("goto"));
            run.SendCrm(4053, "");
            Assert.Equal("clear", run.NextPlayerCommand("clear"));
            Assert.EndsWith("logo/NotRegistered.mp4", run.NextPlayerCommand("add "));
            Assert.Equal("goto 1", run.NextPlayerCommand("goto"));
            run.SendCrm(4031, "");
            Assert.EndsWith(";1", (string)run.NextCrmMessage(4031)["value"]);
        }

        /// <summary>
        /// Not activated, playback from the CRM service is refused: a playlist, a player command,
        /// a media to play once.
        /// </summary>
        [Fact]
        public void RefusesPlaybackWhileNotActivated()
        {
            if (run.PassedInView(typeof(CrmLinkTests)))
            {
                return;
            }

            run.SendCrm(4041, "playlist.txt;");
            Assert.Equal("ERROR MODE", (string)run.NextCrmMessage(4041)["value"]);
            run.SendCrm(4040, "play;");
            JObject command = run.NextCrmMessage(4040);
            Assert.Equal("mode", (string)command["text"]);
            Assert.Equal("ERROR", (string)command["value"]);
            run.SendCrm(4078, "clip.mp4;0");
            Assert.Equal("ERROR", (string)run.NextCrmMessage(4078)["value"]);
        }

        /// <summary>
        /// A device outside a wall answers the wall and bus commands for itself: its wall status
        /// (no devices), a wall configuration refused while not activated, bus-only commands and a
        /// speed off the firmware's list refused, each with one answer (asked twice, the second
        /// ask gets the second refusal).
        /// </summary>
        [Fact]
        public void AnswersWallAndBusCommandsAsASingleDevice()
        {
            if (run.PassedInView(typeof(CrmLinkTests)))
            {
                return;
            }

            run.SendCrm(4046, "");
            Assert.Empty(JObject.Parse((string)run.NextCrmMessage(4046)["value"])["DeviceStatus"]);
            run.SendCrm(4047, "{\"Name\":\"wall\",\"Width\":2,\"Height\":1}");
            Assert.Equal("ERROR", (string)run.NextCrmMessage(4047)["value"]);
            run.SendCrm(4042, "");
            Assert.Equal("ERROR MODE", (string)run.NextCrmMessage(4042)["value"]);
            for (int i = 0; i < 2; i++)
            {
                run.SendCrm(4074, "");
                Assert.Equal("ERROR MODE", (string)run.NextCrmMessage(4074)["value"]);
            }
            for (int i = 0; i < 2; i++)
            {
                run.SendCrm(4066, "1");
                Assert.Equal("ERROR", (string)run.NextCrmMessage(4066)["value"]);
            }
            run.SendCrm(4065, "");
            Assert.Equal("670", (string)run.NextCrmMessage(4065)["value"]);
        }

        /// <summary>
        /// The media scan probed the clip with ffprobe and recorded it; it has no signature, so it
        /// is not marked signed. (Until the start has finished, the request goes unanswered.)
        /// </summary>
        [Fact]
        public void ReportsTheScannedMediaAsUnsigned()
        {
            if (run.PassedInView(typeof(CrmLinkTests)))
            {
                return;
            }

            string clip = "";
            string[] media = { };
            for (int i = 0; i < 30 && !clip.StartsWith("clip.mp4;1;"); i++)
            {
                run.SendCrm(4039, "");
                try
                {
                    media = ((string)run.NextCrmMessage(4039, 1000)["value"]).Split('\n');
                    clip = media.FirstOrDefault(m => m.StartsWith("clip.mp4;")) ?? "";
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
            // A file that ffprobe can't read is recorded with its own hash.
            byte[] notes = File.ReadAllBytes(Path.Combine(run.Folder, "media", "notes.txt"));
            Assert.Equal(BitConverter.ToString(MD5.Create().ComputeHash(notes)).Replace("-", ""), media.Single(m => m.StartsWith("notes.txt;")).Split(';')[3]);
        }

        /// <summary>
        /// Not activated, the device stays in registration mode and says so.
        /// </summary>
        [Fact]
        public void AnswersThatItIsNotActivated()
        {
            if (run.PassedInView(typeof(CrmLinkTests)))
            {
                return;
            }

            run.SendCrm(4032, "");
            Assert.Equal("False", (string)run.NextCrmMessage(4032)["value"]);
            run.SendCrm(4030, "");
            Assert.Equal("4;False", (string)run.NextCrmMessage(4030)["value"]);
        }

        private bool Register4Becomes(int screenBit)
        {
            using (var registers = new FileStream(Path.Combine(run.Folder, "i2c"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            {
                for (int i = 0; i < 50; i++)
                {
                    registers.Seek(4, SeekOrigin.Begin);
                    if ((registers.ReadByte() & 2) == screenBit)
                    {
                        return true;
                    }
                    Thread.Sleep(100);
                }
            }
            return false;
        }
    }
}
