using System;
using System.Linq;
using System.Threading.Tasks;
using CoreService;
using PelriVel;
using Xunit;

namespace DorreNex.Tests.CoreService
{
    public class CoreSettingsTests
    {
        /// <summary>
        /// Brightness levels come 80 then 50, so the ascending order asserted is the manager's
        /// doing; the engine speeds are 650 and 750.
        /// </summary>
        private const string FirmwareJson = "{\"label\":\"DT\",\"brightness\":[{\"value\":80,\"r\":8,\"g\":8,\"b\":8},{\"value\":50,\"r\":5,\"g\":5,\"b\":5}],\"rpm\":[650,750]}";

        private static async Task<FirmwareSettingsManager> GetFirmwareSettingsManager(CoreLink link)
        {
            link.Core.Replies[(int)CoreCmdCode.GetFirmwareSettings] = FirmwareJson;
            var manager = new FirmwareSettingsManager(link.Service, new FirmwareSettingsManagerConfig("", DeviceType.Solo));
            await manager.Initialize();
            return manager;
        }

        [Fact]
        public async Task LicensesAreReadFromCoreAndOnlyChangedOnesPushedWithTrustedDate()
        {
            using var link = await CoreLink.Start();
            link.Core.Replies[(int)CoreCmdCode.GetLicenseTimeEnd] = "1900000000";
            link.Core.Replies[(int)CoreCmdCode.GetLicenseSyncEnd] = "1900000001";
            // -1 is handled like any other licence code here and is pushed back as "-1".
            link.Core.Replies[(int)CoreCmdCode.GetLicenseDemoEnd] = "-1";
            link.Core.Replies[(int)CoreCmdCode.SetLicenses] = "OK";
            var manager = new LicenseManager(link.Service);
            await manager.Initialize();
            var platformDate = DateTimeOffset.UtcNow.AddMinutes(10);

            // These are the same codes the core gave, so nothing is sent.
            await manager.SetLicenses(platformDate, new DeviceLicense(1900000000), new DeviceLicense(1900000001), new DeviceLicense(-1));
            // Checked before the next call, whose SET_LICENSES would make it true.
            bool unchangedSent = link.Core.Received.Any(m => (int)m["code"] == (int)CoreCmdCode.SetLicenses);
            // Only the sync code changes, 1900000001 to 1900000099, yet the whole set is sent.
            CoreCmdResult result = await manager.SetLicenses(platformDate, new DeviceLicense(1900000000), new DeviceLicense(1900000099), new DeviceLicense(-1));

            Assert.False(unchangedSent);
            Assert.Equal(CoreCmdResult.Ok, result);
            // The value is the platform date in Unix seconds, then the time, sync and demo codes,
            // separated by ';'.
            Assert.Equal($"{platformDate.ToUnixTimeSeconds()};1900000000;1900000099;-1", (string)(await link.Core.WaitFor(CoreCmdCode.SetLicenses))["value"]);
            Assert.Equal(1900000099, manager.GetLicense(LicenseType.Sync).Code);
        }

        [Fact]
        public async Task DeviceModeIsReadFromCoreAndFollowsItsNotice()
        {
            using var link = await CoreLink.Start();
            // "1" is read as Player, and the notice's "0" turns it to Crm.
            link.Core.Replies[(int)CoreCmdCode.GetOperationMode] = "1";
            var manager = new DeviceModeManager(link.Service, new DeviceTypeProvider(DeviceType.Solo));
            var changed = new TaskCompletionSource<DeviceMode>();
            manager.DeviceModeChanged += (s, mode) => changed.TrySetResult(mode);

            await manager.Initialize();
            DeviceMode initial = manager.DeviceMode;
            await link.Core.Send("log", 1013, "OPERATION_MODE_UPDATED", "0");

            Assert.Equal(DeviceMode.Player, initial);
            Assert.Equal(DeviceMode.Crm, await changed.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task FirmwareSettingsComeFromCoreWithBrightnessLevelsAscending()
        {
            using var link = await CoreLink.Start();

            FirmwareSettingsManager manager = await GetFirmwareSettingsManager(link);

            Assert.Equal(DeviceModel.DT, manager.DeviceModel);
            Assert.Equal(new[] { 50, 80 }, manager.FirmwareSettings.Brightness.Select(b => b.Value));
        }

        [Fact]
        public async Task BrightnessOutsideFirmwareLevelsIsRefusedAndALevelReplacesColour()
        {
            using var link = await CoreLink.Start();
            // With brightness -1 the manager holds the colour instead.
            link.Core.Replies[(int)CoreCmdCode.GetBrightness] = "-1";
            link.Core.Replies[(int)CoreCmdCode.GetColor] = "10;20;30";
            link.Core.Replies[(int)CoreCmdCode.SetBrightness] = "OK";
            var manager = new ColorSettingsManager(link.Service, await GetFirmwareSettingsManager(link));

            await manager.Initialize();
            (byte, byte, byte) colour = (manager.ColorSettings.R, manager.ColorSettings.G, manager.ColorSettings.B);
            // 55 is not a firmware level (50 or 80), so it is refused and no command reaches the
            // core.
            CoreCmdResult refused = await manager.SetBrightness(55);
            // Checked before the accepted call, which does send SET_BRIGHTNESS.
            bool refusedSent = link.Core.Received.Any(m => (int)m["code"] == (int)CoreCmdCode.SetBrightness);
            CoreCmdResult accepted = await manager.SetBrightness(50);

            Assert.Equal(((byte)10, (byte)20, (byte)30), colour);
            Assert.Equal((CoreCmdResult.InvalidArgument, false), (refused, refusedSent));
            Assert.Equal((CoreCmdResult.Ok, 50), (accepted, manager.Brightness));
            // Setting a level drops the colour.
            Assert.Null(manager.ColorSettings);
        }

        [Fact]
        public async Task EngineSpeedIsSetOnlyToAFirmwareSpeed()
        {
            using var link = await CoreLink.Start();
            // The core's 700 is taken as the current target, yet the firmware speeds are 650 and
            // 750, so setting 700 is refused.
            link.Core.Replies[(int)CoreCmdCode.GetUserEngineSpeed] = "700";
            link.Core.Replies[(int)CoreCmdCode.SetUserEngineSpeed] = "OK";
            var controller = new EngineSpeedController(link.Service, new DeviceTypeProvider(DeviceType.Solo), await GetFirmwareSettingsManager(link));

            await controller.Initialize();
            int? initial = controller.TargetEngineSpeed;
            CoreCmdResult refused = await controller.SetUserEngineSpeed(700);
            CoreCmdResult accepted = await controller.SetUserEngineSpeed(750);

            Assert.Equal(700, initial);
            Assert.Equal((CoreCmdResult.InvalidArgument, CoreCmdResult.Ok, 750), (refused, accepted, controller.TargetEngineSpeed));
            // The speed goes with a trailing ';'.
            Assert.Equal("750;", (string)(await link.Core.WaitFor(CoreCmdCode.SetUserEngineSpeed))["value"]);
        }
    }
}
