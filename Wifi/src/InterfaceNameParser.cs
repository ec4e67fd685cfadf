/*
 * Finds the first non-loopback network interface whose name contains the given pattern, for
 * example "eth0" for "eth", using the order returned by GetAllNetworkInterfaces. Returns an empty
 * string when none matches, and rethrows any lookup error with its message.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using PelriVel;
using PelriVel.Wifi;

namespace Wifi
{
    public class InterfaceNameParser : IInterfaceNameParser
    {
        public string GetInterfaceName(string pattern)
        {
            string interfaceName;
            try
            {
                interfaceName = NetworkInterface.GetAllNetworkInterfaces()
                                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                                    .FirstOrDefault(n => n.Name.Contains(pattern))?.Name ?? "";
            }
            catch (Exception ex)
            {
                throw new Exception("Find network interface error: " + ex.GetMessage());
            }
            return interfaceName;
        }
    }
}
