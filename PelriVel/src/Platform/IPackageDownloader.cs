/*
 * Downloads platform packages for an update id and reports whether a download is under way. It
 * also checks whether a package needs downloading or is cached, returning the cache item through
 * an out parameter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelriVel.Platform
{
    public interface IPackageDownloader
    {
        bool IsDownloadingPackages { get; }

        Task<Result> Download<T>(
            string updateId,
            IReadOnlyList<T> packages) where T : IPlatformDownloadPackageInfo;

        bool NeedToDownloadPackage(IPackageInfo package);

        bool IsPackageInCache(IPackageInfo package, out PackageCacheItem cachedPackage);
    }
}
