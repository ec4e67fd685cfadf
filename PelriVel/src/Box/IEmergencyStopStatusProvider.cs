/*
 * Exposes the emergency-stop status as a Result value.
 */
namespace PelriVel.Box
{
    public interface IEmergencyStopStatusProvider
    {
        Result EmergencyStopStatus { get; }
    }
}
