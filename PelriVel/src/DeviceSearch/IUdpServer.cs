/*
 * Disposable server that can be started and stopped, reports IsRunning and raises DeviceFoundEvent
 * with a Device.
 */
using System;

namespace PelriVel.DeviceSearch
{
    public interface IUdpServer : IDisposable
    {
        bool IsRunning { get; }

        event EventHandler<Device> DeviceFoundEvent;

        void Start();
        
        void Stop();
    }
}
