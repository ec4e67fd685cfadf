using System;
using System.Threading.Tasks;
using CoreService;
using Newtonsoft.Json.Linq;
using PelriVel;
using Xunit;

namespace DorreNex.Tests.CoreService
{
    public class CoreLinkTests
    {
        [Fact]
        public async Task CommandReachesCoreAsJsonAndReplyCompletesIt()
        {
            using var link = await CoreLink.Start();
            // Start answers only GET_SCREEN_ANGLE; each test adds the replies it needs.
            link.Core.Replies[(int)CoreCmdCode.SetBrightness] = "OK";

            CoreCmdResult result = await link.Service.SetBrightness(60);

            JObject sent = await link.Core.WaitFor(CoreCmdCode.SetBrightness);
            Assert.Equal(("cmd", "SET_BRIGHTNESS", "60"), ((string)sent["type"], (string)sent["text"], (string)sent["value"]));
            Assert.Equal(CoreCmdResult.Ok, result);
        }

        [Fact]
        public async Task PlayerCommandReplyIsMatchedByTheCommandNamedInText()
        {
            using var link = await CoreLink.Start();
            // GetVolume goes out as SEND_PLAYER_COMMAND, and the peer answers it with "35" under
            // the command's name.
            link.Core.Replies[(int)CoreCmdCode.SendPlayerCommand] = "35";

            int volume = await link.Service.GetVolume();

            Assert.Equal("volget;;", (string)(await link.Core.WaitFor(CoreCmdCode.SendPlayerCommand))["value"]);
            Assert.Equal(35, volume);
        }

        [Fact]
        public async Task ReplyThatDoesNotComeInTimeGivesTheTimeoutError()
        {
            // A 300 ms request timeout with no SetBrightness reply set, so the request outlives
            // it.
            using var link = await CoreLink.Start(TimeSpan.FromMilliseconds(300));

            Task<CoreCmdResult> request = link.Service.SetBrightness(60);

            await link.Core.WaitFor(CoreCmdCode.SetBrightness);
            // A timed-out request completes with Error rather than throwing.
            Assert.Equal(CoreCmdResult.Error, await request.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task CoreWarningRaisesLogEventAndDisconnectIsSeen()
        {
            using var link = await CoreLink.Start();
            var events = new TaskCompletionSource<CoreEventArgs>();
            link.Service.CoreEvent += (s, e) => events.TrySetResult(e);

            // Code 2001 comes back as CriticalTemperature, and a "warning" notice raises a Log
            // event.
            await link.Core.Send("warning", 2001, "CRITICAL_TEMP", "81");
            CoreEventArgs raised = await events.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // Closing the peer's socket is the disconnect; the loop gives the service up to 100 ×
            // 50 ms = 5 s to see it.
            link.Core.Dispose();
            for (int i = 0; i < 100 && link.Service.IsCoreConnected; i++)
            {
                await Task.Delay(50);
            }

            Assert.Equal((CoreEventType.Log, CoreCmdCode.CriticalTemperature, "81"), (raised.EventType, raised.Message.Code, raised.Message.Value));
            Assert.False(link.Service.IsCoreConnected);
        }

        [Fact]
        public async Task CoreHardwareErrorIsRecordedWithItsRays()
        {
            using var link = await CoreLink.Start();
            var manager = new HardwareErrorManager(link.Service);

            // Value 5 is binary 101, matching rays 0 and 2 asserted below.
            await link.Core.Send("error", 3006, "ERROR_3V_DROPPED", "5");
            for (int i = 0; i < 100 && manager.HardwareErrors.Count == 0; i++)
            {
                await Task.Delay(50);
            }

            Assert.Equal(new[] { CoreHardwareErrorCode.Error3vDropped }, manager.HardwareErrors);
            Assert.Equal(new[] { 0, 2 }, manager.RayErrors[0].RayIndices);
        }
    }
}
