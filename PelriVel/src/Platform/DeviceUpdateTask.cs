/*
 * Immutable description of one device update: its list of packages, an update identifier and a
 * creation time, each stored as passed to the constructor.
 */
using System;
using System.Collections.Generic;

namespace PelriVel.Platform
{
    public sealed class DeviceUpdateTask
    {
        public IReadOnlyList<UpdatePackageInfo> Packages { get; }
        public string UpdateId { get; }
        public DateTime CreatedDate { get; }

        public DeviceUpdateTask(IReadOnlyList<UpdatePackageInfo> packages, string updateId, DateTime createdDate)
        {
            Packages = packages;
            UpdateId = updateId;
            CreatedDate = createdDate;
        }
    }
}
