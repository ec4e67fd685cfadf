// Stand-in for the ArtNet library's ArtNet.Crm (not served), written from its callers:
// applies the changed channels (ArtNetChannels) through the Box's own services.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.ArtNet;
using PelriVel.Box;
using PelriVel.SingleApp;

namespace ArtNet.Crm
{
    public sealed class ArtNetServiceController : IArtNetServiceController
    {
        public IWallManager WallManager { get; }
        public IMediaPlayer MediaPlayer { get; }
        public IColorSettingsManager ColorSettingsManager { get; }

        public ArtNetServiceController(IWallManager wallManager, IMediaPlayer mediaPlayer, IColorSettingsManager colorSettingsManager)
        {
            WallManager = wallManager;
            MediaPlayer = mediaPlayer;
            ColorSettingsManager = colorSettingsManager;
        }

        /// <summary>
        /// Each setting is applied on its own, so one failing does not stop the others.
        /// </summary>
        public async Task HandleCommands(CommandSet commands)
        {
            var values = commands.Commands;
            if (values.TryGetValue(ArtNetChannels.Power, out var power))
            {
                await Apply("power", () => WallManager.SetDevicePower(power >= 128)).ConfigureAwait(false);
            }

            if (values.TryGetValue(ArtNetChannels.Brightness, out var brightness))
            {
                await Apply("brightness", () => SetBrightness(brightness)).ConfigureAwait(false);
            }

            if (values.ContainsKey(ArtNetChannels.Red) || values.ContainsKey(ArtNetChannels.Green) || values.ContainsKey(ArtNetChannels.Blue))
            {
                await Apply("color", () => SetColor(values)).ConfigureAwait(false);
            }

            if (values.TryGetValue(ArtNetChannels.PlayerCommand, out var playerCommand) && playerCommand >= 10 && playerCommand < 60)
            {
                var code = (SingleAppPlayerCmdCode)(playerCommand / 10 - 1);
                await Apply("player command", () => MediaPlayer.SendPlayerCommand(PlayerCommand.FromSingleAppPlayerCmdCode(code))).ConfigureAwait(false);
            }
        }

        private Task SetBrightness(byte value)
        {
            var levels = ColorSettingsManager.BrightnessLevels;
            return ColorSettingsManager.SetBrightness(levels[value * levels.Count / 256].Value);
        }

        /// <summary>
        /// A colour channel that the packet lacks keeps its current value.
        /// </summary>
        private Task SetColor(IReadOnlyDictionary<int, byte> values)
        {
            var current = ColorSettingsManager.ColorSettings ?? new ColorSettings(0, 0, 0);
            var color = new ColorSettings(
                values.TryGetValue(ArtNetChannels.Red, out var r) ? r : current.R,
                values.TryGetValue(ArtNetChannels.Green, out var g) ? g : current.G,
                values.TryGetValue(ArtNetChannels.Blue, out var b) ? b : current.B);
            return ColorSettingsManager.SetColorSettings(color);
        }

        private static async Task Apply(string setting, Func<Task> action)
        {
            try
            {
                Logger.Info($"Art-Net: set {setting}");
                await action().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Warn($"Art-Net: can't set {setting}: {ex.Message}");
            }
        }
    }
}
