/*
 * Decides from a system version string and a new one whether to install.
 */
namespace PelriVel
{
    public interface IPackageVersionComparator
    {
        bool ShouldBeInstalled(string systemPackageVersion, string newPackageVersion);
    }
}
