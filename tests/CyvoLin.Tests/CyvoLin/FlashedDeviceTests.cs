using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyvoLin.Tests
{
    [Collection("CyvoLin")]
    public class FlashedDeviceTests : IClassFixture<FlashedDeviceTests.FlashedDevice>
    {
        /// <summary>
        /// A second device, run as its own Mono process ("mono CyvoLin.exe -p ./") inside the
        /// private view of stubs/private-view.sh, so its system tools (systemctl, timedatectl) are
        /// the stand-ins: the shipped settings plus what a first start leaves (device/config, taken
        /// from CyvoLinRun's folder), a firmware package fpga/100.xsvf, a rotor period in the
        /// display board's registers 7-8, no player, and the test as CRM service. Given an RS485
        /// algorithm (distro.json's className), its bus is the pseudo-terminal ttyRS485 (socat) with
        /// the engine stand-in stubs/Rs485Peer at the other end, whose first answer has a broken
        /// CRC, and stubs/SerialModemLines preloaded into mono.
        /// </summary>
        public sealed class FlashedDevice : IDisposable
        {
            public readonly string Folder = Path.Combine(Path.GetTempPath(), "cyvolin-test-" + Guid.NewGuid().ToString("N"));
            private readonly List<JObject> crmMessages = new List<JObject>();
            private readonly TcpListener crm = new TcpListener(IPAddress.Loopback, 0);
            private readonly Process cyvolin;
            private NetworkStream crmStream;

            public FlashedDevice(CyvoLinRun first) : this(first, null)
            {
            }

            internal FlashedDevice(CyvoLinRun first, string algorithm485)
            {
                crm.Start();
                CyvoLinRun.CopySettings(Folder, "TCP;player;true 127.0.0.1;1", CyvoLinRun.Port(crm));
                File.Copy(Path.Combine(first.Folder, "device", "config"), Path.Combine(Folder, "device", "config"));
                Directory.CreateDirectory(Path.Combine(Folder, "fpga"));
                File.WriteAllBytes(Path.Combine(Folder, "fpga", "100.xsvf"), new byte[] { 0x07, 0x00, 0x13, 0x00, 0x00 });
                using (var registers = new FileStream(Path.Combine(Folder, "i2c"), FileMode.Open))
                {
                    registers.Seek(7, SeekOrigin.Begin);
                    registers.Write(new byte[] { 39979 >> 8, 39979 & 0xFF }, 0, 2);
                }

                string exe = new Uri(typeof(Setting).Assembly.CodeBase).LocalPath;
                string stubs = Path.Combine(CyvoLinRun.RepoRoot(), "stubs");
                string start = "exec mono '" + exe + "' -p ./ > cyvolin.log 2>&1";
                if (algorithm485 != null)
                {
                    string distro = Path.Combine(Folder, "distro.json");
                    File.WriteAllText(distro, File.ReadAllText(distro).Replace("\"className\": \"DEFAULT\"", "\"className\": \"" + algorithm485 + "\""));
                    CyvoLinRun.Run("gcc", "-shared -fPIC -o " + Path.Combine(Folder, "modem.so") + " " + Path.Combine(stubs, "SerialModemLines", "modem.c") + " -ldl");
                    // socat looks for the device opening the bus every pty-interval (1 s by default) and
                    // starts the peer only then; frames sent meanwhile would reach the peer at once.
                    start = "socat pty,link=ttyRS485,raw,echo=0,wait-slave,pty-interval=0.01 'EXEC:python3 " + Path.Combine(stubs, "Rs485Peer", "rs485_peer.py") + " --bad-crc 1' 2> rs485.log & " +
                        "while [ ! -e ttyRS485 ]; do sleep 0.1; done; LD_PRELOAD=" + Path.Combine(Folder, "modem.so") + " " + start;
                }
                cyvolin = Process.Start(new ProcessStartInfo(Path.Combine(stubs, "private-view.sh"), "view bash -c \"" + start + "\"") { UseShellExecute = false, WorkingDirectory = Folder });
                Task.Run(() =>
                {
                    TcpClient client = crm.AcceptTcpClient();
                    crmStream = client.GetStream();
                    var reader = new StreamReader(crmStream);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim() != "")
                        {
                            lock (crmMessages)
                            {
                                crmMessages.Add(JObject.Parse(line));
                                Monitor.PulseAll(crmMessages);
                            }
                        }
                    }
                });
            }

            /// <summary>
            /// The first message from the device (from the one numbered "from" on) that matches.
            /// </summary>
            public JObject WaitFor(Func<JObject, bool> match, int from = 0, int timeoutMs = 90000)
            {
                DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                lock (crmMessages)
                {
                    JObject message;
                    while ((message = crmMessages.Skip(from).FirstOrDefault(match)) == null)
                    {
                        if (!Monitor.Wait(crmMessages, Math.Max((int)(end - DateTime.UtcNow).TotalMilliseconds, 0)))
                        {
                            throw new TimeoutException("No such CRM message");
                        }
                    }
                    return message;
                }
            }

            public JObject WaitUntilStarted()
            {
                return WaitFor(message => (string)message["text"] == "MONITOR_IS_ON");
            }

            /// <summary>
            /// Sends a command as the CRM service and returns the value the device answers.
            /// </summary>
            public string Ask(int code, string value)
            {
                int from;
                lock (crmMessages)
                {
                    from = crmMessages.Count;
                }
                CyvoLinRun.SendCrm(crmStream, code, value);
                return (string)WaitFor(message => (int)message["code"] == code && (string)message["type"] == "cmd", from, 30000)["value"];
            }

            public void Dispose()
            {
                try
                {
                    cyvolin.Kill();
                    cyvolin.WaitForExit(5000);
                }
                catch
                {
                }
                crm.Stop();
                try
                {
                    CyvoLinRun.Run("chattr", "-R -i " + Folder);
                    Directory.Delete(Folder, true);
                }
                catch
                {
                }
            }
        }

        private readonly FlashedDevice device;

        public FlashedDeviceTests(FlashedDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// The newest firmware package is flashed at start and its date kept; with no licence the
        /// device then goes to the licence-expired mode (7) and says so to the CRM service. The
        /// licence times the CRM service sends are kept and read back; being past, the device
        /// stays in mode 7.
        /// </summary>
        [Fact]
        public void FlashesTheNewestFirmwareThenStopsAtTheMissingLicence()
        {
            JObject monitor = device.WaitUntilStarted();
            Assert.Equal("MONITOR_TURNED_ON", (string)device.WaitFor(message => true)["text"]);
            Assert.Equal("1;7", (string)monitor["value"]);
            Assert.Contains("<DateUpdate>100</DateUpdate>", File.ReadAllText(Path.Combine(device.Folder, "device", "SettingLocal.xml")));

            Assert.Equal("OK", device.Ask(4067, "1;2;3;4"));
            Assert.Equal("2", device.Ask(4035, ""));
            Assert.Equal("3", device.Ask(4036, ""));
            Assert.Equal("4", device.Ask(4037, ""));
            Assert.Equal("7;False", device.Ask(4030, ""));
        }

        /// <summary>
        /// Colour and brightness (a level of fw.json) go to the display board's registers 0-2 and
        /// are read back; the temperature (file "temp") and the engine speed (from the rotor
        /// period) are the board's readings.
        /// </summary>
        [Fact]
        public void SetsAndReadsTheDisplayBoard()
        {
            device.WaitUntilStarted();

            Assert.Equal("OK", device.Ask(4029, "10;20;30"));
            Assert.Equal("10;20;30", device.Ask(4073, ""));
            Assert.Equal("OK", device.Ask(4072, "50"));
            Assert.Equal("50", device.Ask(4071, ""));
            Assert.Equal(new byte[] { 70, 55, 128 }, File.ReadAllBytes(Path.Combine(device.Folder, "i2c")).Take(3));
            string temperature = device.Ask(4033, "");
            for (int i = 0; i < 20 && temperature != "45"; i++)
            {
                Thread.Sleep(500);
                temperature = device.Ask(4033, "");
            }
            Assert.Equal("45", temperature);
            Assert.InRange(double.Parse(device.Ask(4034, ""), CultureInfo.InvariantCulture), 669, 671);
        }

        /// <summary>
        /// Time through the stand-ins of the system tools: the device switched network time on
        /// (systemctl), so timedatectl reports the clock synchronized and the sync time is
        /// answered; a time zone is set and read back, an unknown one is refused.
        /// </summary>
        [Fact]
        public void SyncsTheClockAndTimeZoneThroughTheSystemTools()
        {
            device.WaitUntilStarted();

            Assert.StartsWith("OK;", device.Ask(4081, ""));
            Assert.Equal("OK", device.Ask(4080, "Europe/Kiev"));
            Assert.Equal("Europe/Kiev", device.Ask(4079, ""));
            Assert.Equal("ERROR", device.Ask(4080, "Nowhere/Town"));
        }
    }
}
