/*
 * Treats the files in a package directory as the list of installed packages. Each file name,
 * without its extension, is parsed as name_version. The directory is created at construction.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PelriVel
{
    public class WindowsPackageManager : IPackageManager
    {
        public string PackagesDirectory { get; }

        public WindowsPackageManager(string packagesDirectoryPath)
        {
            Utilities.CreateDirectory(packagesDirectoryPath);
            PackagesDirectory = packagesDirectoryPath;
        }

        public IEnumerable<IPackageInfo> GetInstalledPackages(bool welnerenPackagesOnly)
        {
            // The directory is read only when the returned sequence is enumerated.
            return Directory
                .EnumerateFiles(PackagesDirectory)
                .Select(Path.GetFileNameWithoutExtension)
                .Where(name => name.Contains('_')) // should be in the form of package-name_package-version
                .Select(name =>
                {
                    // Splits at the first underscore, so my-pkg_1.2_beta.zip gives name my-pkg and
                    // version 1.2_beta. Files with no underscore were filtered out above.
                    var versionDelimiterIdx = name.IndexOf('_');
                    var packageName = name.Substring(0, versionDelimiterIdx);
                    var packageVersion = name.Substring(versionDelimiterIdx + 1);
                    return new DefaultPackageInfo(packageName, packageVersion);
                });
        }
    }
}
