/*
 * Reports whether this device is registered.
 */
namespace PelriVel
{
    public interface IRegistrationStatusProvider
    {
        bool IsDeviceRegistered { get; }
    }
}
