/*
 * Values 1 to 6 name engine, stator, potentiometer and alarm conditions; BootloaderMode stands
 * apart at 256.
 */
namespace PelriVel
{
    public enum CorePicStatusCode
    {
        EngineNotRunning = 1,
        EngineInductionError = 2,
        NoJumperInStatorError = 3,
        PotentiometerError = 4,
        AlarmError = 5,
        AlarmErrorMaster = 6,
        BootloaderMode = 256
    }
}
