using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using RSAEncryptionLib;
using Xunit;

namespace CyvoLin.Tests
{
    [Collection("CyvoLin")]
    public class LocalServiceTests
    {
        private readonly CyvoLinRun run;

        public LocalServiceTests(CyvoLinRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// An update's progress, told to the local service on 127.0.0.1:1337, is relayed to the
        /// CRM service.
        /// </summary>
        [Fact]
        public void RelaysUpdateProgressToTheCrmService()
        {
            if (run.PassedInView(typeof(LocalServiceTests)))
            {
                return;
            }

            using (var client = new TcpClient("127.0.0.1", 1337))
            {
                byte[] message = Encoding.UTF8.GetBytes("{\"type\":\"log\",\"date\":\"0\",\"code\":5010,\"value\":\"core;1.0\",\"text\":\"START_UPDATE\"}\n");
                client.GetStream().Write(message, 0, message.Length);

                var relayed = run.NextCrmMessage(5010);
                Assert.Equal("START_UPDATE", (string)relayed["text"]);
                Assert.Equal("core;1.0", (string)relayed["value"]);
            }
        }

        /// <summary>
        /// An SD card update told to the local service shows the downloading notice, its end the
        /// eject notice; both are relayed to the CRM service.
        /// </summary>
        [Fact]
        public void ShowsTheSdCardUpdateAndRelaysIt()
        {
            if (run.PassedInView(typeof(LocalServiceTests)))
            {
                return;
            }

            foreach (string notice in new[] { "Downloading.mp4", "EjectSD.mp4" })
            {
                File.Copy(Path.Combine(run.Folder, "media", "clip.mp4"), Path.Combine(run.Folder, "logo", notice), true);
            }
            try
            {
                using (var client = new TcpClient("127.0.0.1", 1337))
                {
                    Send(client, "{\"type\":\"log\",\"date\":\"0\",\"code\":5000,\"value\":\"\",\"text\":\"USD_START_UPDATE\"}\n");
                    Assert.EndsWith("logo/Downloading.mp4", run.NextPlayerCommand("add "));
                    Assert.Equal("USD_START_UPDATE", (string)run.NextCrmMessage(5000)["text"]);

                    Send(client, "{\"type\":\"log\",\"date\":\"0\",\"code\":5001,\"value\":\"0\",\"text\":\"USD_STOP_UPDATE\"}\n");
                    Assert.EndsWith("logo/EjectSD.mp4", run.NextPlayerCommand("add "));
                    Assert.Equal("USD_STOP_UPDATE", (string)run.NextCrmMessage(5001)["text"]);
                }
            }
            finally
            {
                // The device stays busy until it restarts after the update; the other tests of this
                // run want it idle.
                run.MainClass.GetField("FlagSDCard").SetValue(null, false);
            }
        }

        /// <summary>
        /// "Keys reloaded" told to the local service loads the media signature's public key from
        /// the settings folder and is relayed to the CRM service.
        /// </summary>
        [Fact]
        public void ReloadsTheKeysAndRelaysIt()
        {
            if (run.PassedInView(typeof(LocalServiceTests)))
            {
                return;
            }

            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                File.WriteAllText(Path.Combine(run.Folder, "device", "PublicKey.xml"), rsa.ToXmlString(false));
            }
            using (var client = new TcpClient("127.0.0.1", 1337))
            {
                Send(client, "{\"type\":\"log\",\"date\":\"0\",\"code\":5015,\"value\":\"\",\"text\":\"KEYS_UPDATED\"}\n");
                Assert.Equal("KEYS_UPDATED", (string)run.NextCrmMessage(5015)["text"]);
            }

            Signature signature = (Signature)typeof(Setting).Assembly.GetType("CyvoLin.sqLite").GetField("DigitalSign").GetValue(null);
            Assert.True(signature.myRsa.KeyLoaded);
        }

        private static void Send(TcpClient client, string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }
    }
}
