using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Box;
using Box.PowerManagement;
using DorreNex.Tests.CoreService;
using PelriVel;
using PelriVel.Platform;
using PelriVel.PowerManagement;
using Xunit;

namespace DorreNex.Tests.Box
{
    public class ScheduleTests
    {
        private static async Task<(CoreLink, WallManager, TimeZoneManager, ScheduleRepository)> Start()
        {
            var link = await CoreLink.Start();
            link.Core.Replies[(int)CoreCmdCode.TurnDeviceOn] = "OK";
            link.Core.Replies[(int)CoreCmdCode.TurnDeviceOff] = "OK";
            var wallManager = new WallManager(link.Service, Stub<ILogManager>.Create(), new WallManagerConfig(DeviceType.Box, TimeSpan.FromSeconds(1)));
            string file = Path.Combine(Path.GetTempPath(), "corebox-" + Guid.NewGuid().ToString("N"), "schedule.json");
            return (link, wallManager, new TimeZoneManager(link.Service), new ScheduleRepository(new FileSystem(), new ScheduleRepositoryConfig(file)));
        }

        private static ScheduleHandler Handler(WallManager wallManager, TimeZoneManager timeZoneManager, ScheduleRepository repository)
        {
            var timeProvider = new PelriVel.TimeProvider();
            return new ScheduleHandler(new SchedulePowerManagerFacade(wallManager), new ScheduleGenerator(wallManager, timeZoneManager, timeProvider),
                repository, timeZoneManager, timeProvider);
        }

        [Fact]
        public async Task ScheduleSwitchesWallPowerOnAndOffAtTheScheduledTimes()
        {
            var (link, wallManager, timeZoneManager, repository) = await Start();
            using var linkScope = link;
            DateTimeOffset now = DateTimeOffset.UtcNow;
            TimeSpan timeOfDay = now.UtcDateTime.TimeOfDay;
            var day = new[] { new ScheduleSchemeAction(true, timeOfDay + TimeSpan.FromSeconds(1)), new ScheduleSchemeAction(false, timeOfDay + TimeSpan.FromSeconds(2)) };
            repository.SaveScheduleScheme(new ScheduleScheme(PowerMode.Schedule,
                new Dictionary<DayOfWeek, IReadOnlyList<ScheduleSchemeAction>> { [now.UtcDateTime.DayOfWeek] = day }, null, ScheduleTimeZone.UTC));

            await Handler(wallManager, timeZoneManager, repository).Initialize();
            var on = await link.Core.WaitFor(CoreCmdCode.TurnDeviceOn);
            var off = await link.Core.WaitFor(CoreCmdCode.TurnDeviceOff);

            Assert.Equal(Constants.DeviceBroadcastName, (string)on["value"]);
            Assert.True((long)off["date"] - now.ToUnixTimeSeconds() >= 1);
            Assert.Equal(new[] { CoreCmdCode.TurnDeviceOn, CoreCmdCode.TurnDeviceOff },
                link.Core.Received.Select(m => (CoreCmdCode)(int)m["code"]).Where(c => c == CoreCmdCode.TurnDeviceOn || c == CoreCmdCode.TurnDeviceOff).Distinct());
        }

        [Fact]
        public async Task DisposedHandlerStopsSwitchingPower()
        {
            var (link, wallManager, timeZoneManager, repository) = await Start();
            using var linkScope = link;
            DateTimeOffset now = DateTimeOffset.UtcNow;
            ScheduleScheme TurnOnIn(int seconds) => new ScheduleScheme(PowerMode.Schedule, new Dictionary<DayOfWeek, IReadOnlyList<ScheduleSchemeAction>>
                { [now.UtcDateTime.DayOfWeek] = new[] { new ScheduleSchemeAction(true, now.UtcDateTime.TimeOfDay + TimeSpan.FromSeconds(seconds)) } }, null, ScheduleTimeZone.UTC);
            repository.SaveScheduleScheme(TurnOnIn(1));
            var handler = Handler(wallManager, timeZoneManager, repository);
            await handler.Initialize();

            // Neither the running plan nor a scheme saved afterwards switches power any more.
            handler.Dispose();
            repository.SaveScheduleScheme(TurnOnIn(2));
            await Task.Delay(3000);

            Assert.DoesNotContain(link.Core.Received, m => (int)m["code"] == (int)CoreCmdCode.TurnDeviceOn);
        }

        [Fact]
        public async Task PlatformManualPowerActionSwitchesWallPower()
        {
            var (link, wallManager, timeZoneManager, repository) = await Start();
            using var linkScope = link;
            await Handler(wallManager, timeZoneManager, repository).Initialize();
            var scheduleProvider = Stub<IScheduleProvider>.Create(("GetSchedule", _ =>
                Task.FromResult(HttpResponse.Ok(new PlatformScheduleScheme(false, DateTimeOffset.UtcNow, null)))));
            var service = new PlatformScheduleService(scheduleProvider, Stub<IDeviceModeManager>.Create(("get_DeviceMode", _ => DeviceMode.Crm)),
                repository, new PlatformScheduleSchemeConverter(), TimeSpan.FromSeconds(1));

            await service.Initialize();
            await service.Start();
            var off = await link.Core.WaitFor(CoreCmdCode.TurnDeviceOff);
            service.Stop();

            Assert.Equal(Constants.DeviceBroadcastName, (string)off["value"]);
            Assert.False(repository.GetScheduleScheme().ManualPowerAction.Power);
        }

        [Fact]
        public async Task TimeZoneComesFromCoreAndSyncErrorPointsAtLocalNtp()
        {
            using var link = await CoreLink.Start();
            link.Core.Replies[(int)CoreCmdCode.GetTimeZone] = "Europe/Berlin";
            link.Core.Replies[(int)CoreCmdCode.SyncTime] = "ERROR;True";
            link.Core.Replies[(int)CoreCmdCode.SetLocalNtpClient] = "OK";
            var manager = new TimeZoneManager(link.Service);

            await manager.Initialize();
            Result<DateTime> sync = await manager.GetLastSyncDate();
            await link.Service.SetLocalNtpClientEnabled(false);

            Assert.Equal("Europe/Berlin", manager.LocalTimeZone.Value.Id);
            Assert.Contains("local NTP server", sync.Error.Message);
            Assert.Equal("False", (string)(await link.Core.WaitFor(CoreCmdCode.SetLocalNtpClient))["value"]);
        }
    }
}
