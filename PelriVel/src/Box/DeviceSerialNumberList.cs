using System.Collections.Generic;

namespace PelriVel.Box
{
    /// <summary>
    /// The devices whose state is saved, and the list sent to the core (which may be the
    /// broadcast list).
    /// </summary>
    public sealed class DeviceSerialNumberList
    {
        public IEnumerable<string> SaveDeviceList { get; }

        public IEnumerable<string> CoreDeviceList { get; }

        public DeviceSerialNumberList(IEnumerable<string> saveDeviceList, IEnumerable<string> coreDeviceList)
        {
            SaveDeviceList = saveDeviceList;
            CoreDeviceList = coreDeviceList;
        }
    }
}
