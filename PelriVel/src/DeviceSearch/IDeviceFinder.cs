/*
 * Disposable device search over a settable list of network interfaces. FindDevices returns found
 * devices and can take a try count, a timeout and a JSON message format flag; DeviceFoundEvent
 * reports Device values.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace PelriVel.DeviceSearch
{
    public interface IDeviceFinder : IDisposable
    {
        IReadOnlyList<NetworkInterface> Interfaces { get; set; }

        Task<List<Device>> FindDevices(
            int tryCount,
            TimeSpan timeout,
            bool jsonMessageFormat = false);

        Task<List<Device>> FindDevices();

        event EventHandler<Device> DeviceFoundEvent;
    }
}
