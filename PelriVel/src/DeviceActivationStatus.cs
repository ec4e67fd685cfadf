/*
 * Ok is 0 and therefore the default value; Error is implicitly 1.
 */
namespace PelriVel
{
    public enum DeviceActivationStatus
    {
        Ok = 0,
        Error
    }
}
