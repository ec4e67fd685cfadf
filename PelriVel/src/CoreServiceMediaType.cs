/*
 * Selects a service screen. Each value equals the CoreCmdCode of the same screen, such as Logo
 * 4053, so a cast between the two enums keeps the code.
 */
namespace PelriVel
{
    public enum CoreServiceMediaType
    {
        WaitingScreen = 4005,
        WifiHost = 4006,
        LicenseError = 4026,
        IncorrectData = 4004,
        NetworkConnectError = 4002,
        InternetConnectError = 4003,
        UnknownError = 4038,
        Logo = 4053,
        Success = 4055,
        /// <summary>
        /// The core's TOOGLE_DIAGNOSTIC_SCREEN command.
        /// </summary>
        DiagnosticScreen = 4021,
    }
}
