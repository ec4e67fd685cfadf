/*
 * Reports the device activation state as Ok or Error.
 */
namespace PelriVel
{
    public interface IActivationStatusProvider
    {
        DeviceActivationStatus GetActivationStatus();
    }
}
