/*
 * Returns interface info by interface name and a DHCP server IP by interface index.
 */
namespace PelriVel
{
    public interface IInterfaceInfoParser
    {
        string GetDhcpServerIp(int interfaceIndex);
        InterfaceInfo GetInterfaceInfo(string interfaceName, bool log = false);
    }
}
