using System;
using System.Collections.Generic;
using System.Linq;
using Equals;

namespace PelriVel
{
  [Equatable]
  public partial class WallStatus
  {
    public WallConfiguration WallConfig { get; }

    public IReadOnlyList<WallChildDeviceStatus> DeviceStatuses { get; }

    public WallStatus(WallConfiguration wallConfig, IReadOnlyList<WallChildDeviceStatus> deviceStatuses)
    {
      WallConfig = wallConfig;
      DeviceStatuses = deviceStatuses;
    }

    /// <summary>
    /// Merges per-device statuses only when both snapshots share an equal wall configuration;
    /// otherwise the new snapshot replaces this one whole.
    /// </summary>
    public WallStatus Update(WallStatus newStatus)
    {
      if (newStatus == null) {
        throw new ArgumentNullException(nameof(newStatus));
      }

      if (!WallConfig.Equals(newStatus.WallConfig)) {
        return newStatus;
      }

      // Result keeps this snapshot's device order and count.
      var statuses = new List<WallChildDeviceStatus>(DeviceStatuses.Count);
      foreach (var deviceStatus in DeviceStatuses) {
        // Matches by serial number; the first match wins if the new snapshot repeats a serial.
        var newDeviceStatus = newStatus.DeviceStatuses.FirstOrDefault(s => s.SerialNumber == deviceStatus.SerialNumber);
        if (newDeviceStatus == null) {
          Logger.Info($"Wall config problem: can't find in new wall config device status of device {deviceStatus.SerialNumber}");
          // One unmatched device abandons the merge and returns the new snapshot unchanged.
          return newStatus;
        }

        statuses.Add(deviceStatus.Update(newDeviceStatus));
      }

      return new WallStatus(WallConfig, statuses);
    }
  }
}
