/*
 * Asks the platform for package updates, describing the device by the installed versions of the
 * firmware package and the meta package. The versions come from the package manager's installed
 * list. A missing firmware version is sent as null, while a missing meta version is logged as an
 * error and sent as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Platform;

namespace PlatformService
{
    public class PackageUpdatesProvider : IPackageUpdatesProvider
    {
        public IPlatformService PlatformService { get; }
        public IPackageManager PackageManager { get; }

        public const string FirmwarePackageName = "welneren-firmware";
        public const string MetaPackageName = "welneren-meta";

        public PackageUpdatesProvider(IPlatformService platformService, IPackageManager packageManager)
        {
            PlatformService = platformService ?? throw new ArgumentNullException(nameof(platformService));
            PackageManager = packageManager ?? throw new ArgumentNullException(nameof(packageManager));
        }

        public Task<HttpResponse<List<DeviceUpdateTask>>> GetPackageUpdates()
        {
            // The list is read once, so both lookups use the same snapshot.
            var packages = PackageManager.GetInstalledPackages(true).ToList();

            string FindInstalledPackageVersion(string packageName) =>
                packages.Find(p => p.Name == packageName)?.Version;

            var firmwareVersion = FindInstalledPackageVersion(FirmwarePackageName);
            var metaVersion = FindInstalledPackageVersion(MetaPackageName);
            if (metaVersion == null)
            {
                Logger.Error("Could not find welneren-meta version!");
            }
            var requestArgs = new GetUpdatesRequest(firmwareVersion: firmwareVersion, metaPackageVersion: metaVersion ?? "");
            return PlatformService.GetPackageUpdates(requestArgs);
        }
    }
}
