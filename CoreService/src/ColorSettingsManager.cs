/*
 * Tracks the device's brightness and color settings as the core reports them, and changes local
 * state only after the core accepts a change. Initialize reads the brightness from the core and
 * uses 100 when none is returned. It fetches color settings only when the brightness holds the
 * disabled marker. The two settings exclude each other: a successful brightness change clears the
 * color settings, and a successful color change marks brightness as disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Services;


namespace CoreService
{
    public class ColorSettingsManager : IColorSettingsManager, IInitializable
    {
        /// <summary>
        /// Marker meaning explicit color settings are in effect instead of a brightness level.
        /// </summary>
        public const int BrightnessDisabledValue = -1;

        public ICoreService CoreService { get; }
        public IFirmwareSettingsManager FirmwareSettingsManager { get; }
        public IReadOnlyList<CoreBrightnessValue> BrightnessLevels => FirmwareSettingsManager.FirmwareSettings.Brightness;
        public int Brightness { get; private set; }
        public ColorSettings ColorSettings { get; private set; }

        public ColorSettingsManager(ICoreService coreService, IFirmwareSettingsManager firmwareSettingsManager)
        {
            CoreService = coreService;
            FirmwareSettingsManager = firmwareSettingsManager;
        }

        public async Task Initialize()
        {
            var coreBrightness = await CoreService.GetBrightness().ConfigureAwait(false);
            Brightness = coreBrightness ?? 100;
            // Color settings exist only in the disabled state, so otherwise ColorSettings stays at
            // its default until a setter succeeds.
            if (Brightness == BrightnessDisabledValue)
            {
                ColorSettings = await CoreService.GetColorSettings().ConfigureAwait(false);
            }
        }

        public async Task<CoreCmdResult> SetBrightness(int value)
        {
            // The value must equal a firmware level's Value exactly; with levels 50 and 60, a
            // request for 55 is rejected here and the core is never called.
            if (!BrightnessLevels.Any(l => l.Value == value))
            {
                Logger.Info("Set brightness error, brightness is not from brightness-level list");
                return CoreCmdResult.InvalidArgument;
            }

            Logger.Info($"Set brightness: {value}");
            var result = await CoreService.SetBrightness(value).ConfigureAwait(false);
            // Any result other than Ok leaves Brightness and ColorSettings at their previous
            // values.
            if (result == CoreCmdResult.Ok)
            {
                Brightness = value;
                ColorSettings = null;
            }
            return result;
        }

        public async Task<CoreCmdResult> SetColorSettings(ColorSettings settings)
        {
            // The settings are not validated locally; only the core's result decides whether they
            // are kept.
            var result = await CoreService.SetColorSettings(settings).ConfigureAwait(false);
            if (result == CoreCmdResult.Ok)
            {
                ColorSettings = settings;
                Brightness = BrightnessDisabledValue;
            }
            return result;
        }
    }
}
