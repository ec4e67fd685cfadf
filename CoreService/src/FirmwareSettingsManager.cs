/*
 * Loads the device's firmware settings once during initialization and exposes them, along with
 * their device model, to the rest of the service. For Solo devices the settings come from the core
 * service; for other device types they are read as JSON from the configured file path. Initialize
 * must run before DeviceModel or FirmwareSettings is read, because FirmwareSettings starts as
 * null. Brightness levels are re-sorted by Value before the settings are stored.
 */
using PelriVel;
using PelriVel.Services;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CoreService
{
    public class FirmwareSettingsManager : IFirmwareSettingsManager, IDeviceModelProvider, IInitializable
    {
        public ICoreService CoreService { get; }
        public FirmwareSettingsManagerConfig Config { get; }

        public DeviceModel DeviceModel => FirmwareSettings.DeviceModel;
        public FirmwareSettings FirmwareSettings { get; private set; } = null!;

        public FirmwareSettingsManager(ICoreService coreService, FirmwareSettingsManagerConfig config)
        {
            CoreService = coreService;
            Config = config;
        }

        public async Task Initialize()
        {
            var firmwareSettings = await GetFirmwareSettings().ConfigureAwait(false);
            // Sorting rebuilds the settings so consumers see brightness in ascending Value order;
            // for example, values 80, 20 and 50 become 20, 50 and 80.
            var brightnessLevels = firmwareSettings.Brightness.OrderBy(b => b.Value).ToList();
            FirmwareSettings = new FirmwareSettings(firmwareSettings.DeviceModel, brightnessLevels, firmwareSettings.Rpm);
        }

        private async Task<FirmwareSettings> GetFirmwareSettings()
        {
            if (Config.DeviceType == DeviceType.Solo)
            {
                var settings = await CoreService.GetFirmwareSettings().ConfigureAwait(false);
                // A null reply from the core service becomes EmptySettings. Exceptions from this
                // call are not caught here, so they propagate out of Initialize.
                return settings ?? FirmwareSettings.EmptySettings;
            }

            try
            {
                // The file read and the deserialization share one try block, so a missing file and
                // malformed JSON both fall back to EmptySettings after logging.
                var json = File.ReadAllText(Config.MasterboxFirmwareSettingsPath);
                return Utilities.DeserializeJson<FirmwareSettings>(json);
            }
            catch(Exception e)
            {
                Logger.Error($"Can't parse masterbox firmware: {e.Message}");
                return FirmwareSettings.EmptySettings;
            }
        }
    }

    public class FirmwareSettingsManagerConfig
    {
        public string MasterboxFirmwareSettingsPath { get; }
        public DeviceType DeviceType { get; }

        public FirmwareSettingsManagerConfig(string masterboxFirmwareSettingsPath, DeviceType deviceType)
        {
            MasterboxFirmwareSettingsPath = masterboxFirmwareSettingsPath;
            DeviceType = deviceType;
        }
    }
}
