/*
 * Extends device power management with wall-level operations: the wall configuration and cached
 * status, an async status query, and a configuration set that returns CoreCmdResult. It also
 * covers engine power per serial number and WallStatusUpdatedEvent. ProcessDeviceList turns raw
 * serial numbers into a DeviceSerialNumberList, and IInitializable supplies initialization.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelriVel.PowerManagement;
using PelriVel.Services;

namespace PelriVel.Box
{
    public interface IWallManager : IDevicePowerManager, IInitializable
    {
        WallConfiguration WallConfig { get; }

        WallStatus CachedWallStatus { get; }

        bool CachedEmergencyStopActivated { get; }

        Task<WallStatus> GetWallStatus();

        Task<CoreCmdResult> SetWallConfiguration(WallConfiguration wallConfig);

        event EventHandler<WallStatus> WallStatusUpdatedEvent;

        DeviceSerialNumberList ProcessDeviceList(IEnumerable<string> deviceSerialNumbers);

        Task SetEnginePower(bool isEngineOn, IEnumerable<string> deviceSerialNumbers = null);

        bool GetEnginePower(string deviceSerialNumber);
    }
}
