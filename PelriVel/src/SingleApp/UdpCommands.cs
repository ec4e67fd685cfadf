/*
 * UDP search command strings: a current one and one named as old.
 */
namespace PelriVel.SingleApp
{
    public static class UdpCommands
    {
        public const string OldDeviceSearchCommand = "Pelrotia";

        public const string DeviceSearchCommand = "DeviceSearch";
    }
}
