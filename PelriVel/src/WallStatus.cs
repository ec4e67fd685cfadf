using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Equals;

namespace PelriVel
{
  [Equatable]
  public partial class WallStatus : IEquatable<WallStatus>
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

    [GeneratedCode("Equals.Fody", "4.0.1.0")]
    [DebuggerNonUserCode]
    static bool EqualsInternal(WallStatus left, WallStatus right)
    {
      if (!Equals(left.WallConfig, right.WallConfig)) return false;
      if (left.DeviceStatuses == null
          ? right.DeviceStatuses != null
          : right.DeviceStatuses == null || !left.DeviceStatuses.SequenceEqual(right.DeviceStatuses)) return false;
      return true;
    }

    [GeneratedCode("Equals.Fody", "4.0.1.0")]
    [DebuggerNonUserCode]
    public bool Equals(WallStatus other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      return EqualsInternal(this, other);
    }

    [GeneratedCode("Equals.Fody", "4.0.1.0")]
    [DebuggerNonUserCode]
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj.GetType() == GetType() && EqualsInternal(this, (WallStatus)obj);
    }

    [GeneratedCode("Equals.Fody", "4.0.1.0")]
    [DebuggerNonUserCode]
    public override int GetHashCode()
    {
      unchecked
      {
        var hash = 0;
        hash = (hash * 397) ^ (WallConfig?.GetHashCode() ?? 0);
        if (DeviceStatuses != null)
        {
          foreach (var item in DeviceStatuses)
          {
            hash = (hash * 397) ^ (item?.GetHashCode() ?? 0);
          }
        }
        return hash;
      }
    }
  }
}
