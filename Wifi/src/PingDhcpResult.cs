/*
 * Lists three ping outcomes: success, unconfigured interface, or failed ping.
 */
namespace Wifi
{
    internal enum PingDhcpResult
    {
        Ok,
        InterfaceNotConfigured,
        PingFail,
    }
}
