/*
 * Lists kinds of core events; the implicit values run from ClientConnected at 0 to
 * ClearUserContent at 11.
 */
namespace PelriVel
{
    public enum CoreEventType
    {
        ClientConnected,
        ClientDisconnected,
        HardwareError,
        Log,
        Analytic,
        FirmwareUpdateError,
        SetWifiMode,
        SetDeviceMode,
        CriticalMemoryUsage,
        SyncNetworks,
        StartWallActivation,
        ClearUserContent
    }
}
