using Newtonsoft.Json.Linq;
using Xunit;

namespace CyvoLin.Tests
{
    [Collection("CyvoLin")]
    public class StartTests
    {
        private readonly CyvoLinRun run;

        public StartTests(CyvoLinRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// The shipped settings describe a device that is named but has no firmware package and is
        /// not activated: it starts in registration mode, connects to the CRM service and sends
        /// the monitor message and its queued firmware error.
        /// </summary>
        [Fact]
        public void StartsInRegistrationModeAndSendsItsFirstMessagesToTheCrmService()
        {
            if (run.PassedInView(typeof(StartTests)))
            {
                return;
            }

            JObject monitor = run.NextCrmMessage(1001);
            Assert.Equal("log", (string)monitor["type"]);
            Assert.Equal("MONITOR_TURNED_ON", (string)monitor["text"]);
            Assert.Equal("0.69.49", (string)monitor["value"]);

            JObject error = run.NextCrmMessage(3004);
            Assert.Equal("error", (string)error["type"]);
            Assert.Equal("ERROR_UPDATE_FPGA", (string)error["text"]);

            Assert.Equal((byte)4, run.Static("Mode"));
            Assert.False((bool)run.Static("FlagActivationCRM"));
        }
    }
}
