/*
 * Immutable response pairing a list of AppPackage entries with an expected install time span; both
 * are stored exactly as given, without validation.
 */
using System;
using System.Collections.Generic;

namespace PelriVel.SingleApp
{
    public sealed class SoftwareUpdateStatusResponse
    {
        public IReadOnlyList<AppPackage> Packages { get; }

        public TimeSpan ExpectedInstallTime { get; }

        public SoftwareUpdateStatusResponse(IReadOnlyList<AppPackage> packages, TimeSpan expectedInstallTime)
        {
            Packages = packages;
            ExpectedInstallTime = expectedInstallTime;
        }
    }
}
