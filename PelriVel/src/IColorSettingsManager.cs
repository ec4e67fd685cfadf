/*
 * Exposes the current brightness, color settings and allowed brightness levels, and changes
 * brightness or colors asynchronously, each returning a CoreCmdResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PelriVel.Services;

namespace PelriVel
{
    public interface IColorSettingsManager : IInitializable
    {
        int Brightness { get;}
        ColorSettings ColorSettings { get;}
        IReadOnlyList<CoreBrightnessValue> BrightnessLevels { get; }
        Task<CoreCmdResult> SetBrightness(int value);
        Task<CoreCmdResult> SetColorSettings(ColorSettings settings);
    }
}
