/*
 * Lists installed packages, limited or not by the welnerenPackagesOnly flag.
 */
using PelriVel.Platform;
using System.Collections.Generic;

namespace PelriVel
{
    public interface IPackageManager
    {
        IEnumerable<IPackageInfo> GetInstalledPackages(bool welnerenPackagesOnly);
    }
}
