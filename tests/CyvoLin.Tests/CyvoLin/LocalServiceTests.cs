using System.Net.Sockets;
using System.Text;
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
            using (var client = new TcpClient("127.0.0.1", 1337))
            {
                byte[] message = Encoding.UTF8.GetBytes("{\"type\":\"log\",\"date\":\"0\",\"code\":5010,\"value\":\"core;1.0\",\"text\":\"START_UPDATE\"}\n");
                client.GetStream().Write(message, 0, message.Length);

                var relayed = run.NextCrmMessage(5010);
                Assert.Equal("START_UPDATE", (string)relayed["text"]);
                Assert.Equal("core;1.0", (string)relayed["value"]);
            }
        }
    }
}
