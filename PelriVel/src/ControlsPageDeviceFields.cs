/*
 * Members come in On and Off pairs for Rs485, power, motor and computer, followed by three status
 * fields.
 */
namespace PelriVel
{
    /// <summary>
    /// Элементы страницы ControlsPage
    /// </summary>
    public enum ControlsPageDeviceFields
    {
        Rs485On,
        Rs485Off,
        PowerOn,
        PowerOff,
        MotorOn,
        MotorOff,
        ComputerOn,
        ComputerOff,
        DeviceModeError,
        Sync,
        HardwareError
    }
}
