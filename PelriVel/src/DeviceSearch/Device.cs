using System.Net;

namespace PelriVel.DeviceSearch
{
    /// <summary>
    /// A device that answered a discovery broadcast: its address and public info.
    /// </summary>
    public sealed class Device
    {
        public IPAddress Address { get; }

        public DevicePublicInfo Info { get; }

        public Device(IPAddress address, DevicePublicInfo info)
        {
            Address = address;
            Info = info;
        }
    }
}
