using System.Threading.Tasks;

namespace PelriVel
{
    /// <summary>
    /// Activates a wall device with the config its master sends, and restores the device's own
    /// Wi-Fi config afterwards.
    /// </summary>
    public interface IDeviceWallActivator
    {
        Task<ActivationResponse> Activate(WallActivationConfig config);

        void RecoverWifiConfig();
    }
}
