/*
 * Updates platform info, app token, pin code and settings, each returning success as a bool; the
 * last three also take a saveConfig flag.
 */
using System.Threading.Tasks;

namespace PelriVel.Platform
{
    public interface IPlatformInfoUpdater
    {
        Task<bool> UpdatePlatformInfo();

        Task<bool> UpdateAppToken(bool saveConfig);

        Task<bool> UpdatePinCode(bool saveConfig);

        Task<bool> UpdateSettingsInfo(bool saveConfig);
    }
}
