/*
 * Holds the current DeviceMode, changes it asynchronously with a CoreCmdResult, and raises
 * DeviceModeChanged with a mode.
 */
using System;
using System.Threading.Tasks;
using PelriVel.Services;

namespace PelriVel
{
    public  interface IDeviceModeManager : IInitializable
	{
        DeviceMode DeviceMode { get; }
        Task<CoreCmdResult> SetDeviceMode(DeviceMode mode);
        event EventHandler<DeviceMode> DeviceModeChanged;
	}
}
