using System.IO;
using System.Net.Sockets;
using Xunit;

namespace CyvoLin.Tests
{
    [Collection("CyvoLin")]
    public class PlayerTests
    {
        private readonly CyvoLinRun run;

        public PlayerTests(CyvoLinRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// The CRM service's "loading" notice is put alone into the player's queue and played.
        /// </summary>
        [Fact]
        public void PlaysTheLoadingNotice()
        {
            if (run.PassedInView(typeof(PlayerTests)))
            {
                return;
            }

            run.SendCrm(4005, "0");

            Assert.Equal("clear", run.NextPlayerCommand("clear"));
            Assert.EndsWith("logo/Loading.mp4", run.NextPlayerCommand("add "));
            Assert.Equal("goto 1", run.NextPlayerCommand("goto"));
        }

        /// <summary>
        /// When the player goes away, CyvoLin reports it, runs the player's start command and
        /// connects again.
        /// </summary>
        [Fact]
        public void RestartsALostPlayer()
        {
            if (run.PassedInView(typeof(PlayerTests)))
            {
                return;
            }

            TcpClient first;
            Assert.True(run.PlayerConnections.TryTake(out first, 30000));
            first.Close();

            Assert.Equal("ERROR_PLAYER", (string)run.NextCrmMessage(3010)["text"]);
            TcpClient second;
            Assert.True(run.PlayerConnections.TryTake(out second, 30000));
            Assert.True(File.Exists(Path.Combine(run.Folder, "player-starts")));
        }
    }
}
