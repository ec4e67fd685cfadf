using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyvoLin.Tests
{
    [Collection("CyvoLin")]
    public class FlashedDeviceTests : IClassFixture<FlashedDeviceTests.FlashedDevice>
    {
        /// <summary>
        /// A second device, run as its own Mono process ("mono CyvoLin.exe -p ./"): the shipped
        /// settings plus what a first start leaves (device/config, taken from CyvoLinRun's folder),
        /// a firmware package fpga/100.xsvf, no player, and the test as CRM service.
        /// </summary>
        public sealed class FlashedDevice : IDisposable
        {
            public readonly string Folder = Path.Combine(Path.GetTempPath(), "cyvolin-test-" + Guid.NewGuid().ToString("N"));
            public readonly BlockingCollection<JObject> CrmMessages = new BlockingCollection<JObject>();
            private readonly TcpListener crm = new TcpListener(IPAddress.Loopback, 0);
            private readonly Process cyvolin;

            public FlashedDevice(CyvoLinRun first)
            {
                CyvoLinRun.CopyFolder(Path.Combine(CyvoLinRun.RepoRoot(), "008_CyvoLin", "settings"), Folder);
                File.Copy(Path.Combine(first.Folder, "device", "config"), Path.Combine(Folder, "device", "config"));
                Directory.CreateDirectory(Path.Combine(Folder, "fpga"));
                File.WriteAllBytes(Path.Combine(Folder, "fpga", "100.xsvf"), new byte[] { 0x07, 0x00, 0x13, 0x00, 0x00 });
                string settingXml = Path.Combine(Folder, "setting.xml");
                File.WriteAllText(settingXml, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(settingXml),
                    "<cmdComands>.*</cmdComands>", "<cmdComands>TCP;player;true 127.0.0.1;1</cmdComands>"));
                crm.Start();
                File.WriteAllText(Path.Combine(Folder, "device", "SettingLocal.xml"),
                    "<setting><PortServis>" + ((IPEndPoint)crm.LocalEndpoint).Port + "</PortServis></setting>");

                string exe = new Uri(typeof(Setting).Assembly.CodeBase).LocalPath;
                cyvolin = Process.Start(new ProcessStartInfo("bash", "-c \"exec mono '" + exe + "' -p ./ > cyvolin.log 2>&1\"") { UseShellExecute = false, WorkingDirectory = Folder });
                Task.Run(() =>
                {
                    var reader = new StreamReader(crm.AcceptTcpClient().GetStream());
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim() != "")
                        {
                            CrmMessages.Add(JObject.Parse(line));
                        }
                    }
                });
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
        /// device then goes to the licence-expired mode (7) and says so to the CRM service.
        /// </summary>
        [Fact]
        public void FlashesTheNewestFirmwareThenStopsAtTheMissingLicence()
        {
            JObject message;
            Assert.True(device.CrmMessages.TryTake(out message, 90000));
            Assert.Equal("MONITOR_TURNED_ON", (string)message["text"]);
            while (device.CrmMessages.TryTake(out message, 30000) && (string)message["text"] != "MONITOR_IS_ON")
            {
            }
            Assert.Equal("1;7", (string)message["value"]);
            Assert.Contains("<DateUpdate>100</DateUpdate>", File.ReadAllText(Path.Combine(device.Folder, "device", "SettingLocal.xml")));
        }
    }
}
