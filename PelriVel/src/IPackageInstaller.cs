/*
 * Defines install outcomes and an installer. The installer installs packages from file paths
 * asynchronously, reports whether an installation is running, and picks packages to install or
 * update. It also inherits install-time calculation.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelriVel
{
    public enum PackageInstallResult
    {
        Ok,

        UnknownError,

        AlreadyRunningError,

        SkipFirstRunError,

        ArchitectureError,

        DependencyError,

        InstallationFailError
    }

    public interface IPackageInstaller : IInstallTimeCalculator
    {
        bool IsInstallationRunning { get; }

        Task<PackageInstallResult> Install(IEnumerable<string> packagePaths);

        List<IPackageInfo> ShouldBeInstalled(IEnumerable<IPackageInfo> packages);

        PackageUpdateReport<T> AnalyzePackagesToUpdate<T>(IEnumerable<T> packages)
            where T : IPackageInfo;
    }
}
