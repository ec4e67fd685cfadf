/*
 * Immutable IP settings: an automatic flag, plus address, netmask, gateway and two DNS servers as
 * unvalidated strings.
 */
namespace PelriVel.Webpage
{
    public sealed class WebpageIpSettings
    {
        public WebpageIpSettings(bool isAuto, string ip, string netmask, string gateway, string dns1, string dns2)
        {
            // Nothing here clears or checks the address strings when IsAuto is true.
            this.IsAuto = isAuto;
            this.Ip = ip;
            this.Netmask = netmask;
            this.Gateway = gateway;
            this.Dns1 = dns1;
            this.Dns2 = dns2;
        }

        public bool IsAuto { get; }

        public string Ip { get; }

        public string Netmask { get; }

        public string Gateway { get; }

        public string Dns1 { get; }

        public string Dns2 { get; }
    }
}
