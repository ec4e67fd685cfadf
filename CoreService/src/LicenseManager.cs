/*
 * Caches one device license per LicenseType and forwards license changes to the core service.
 * Initialize fetches a license for every enum value, and GetLicense returns ExpiredLicense for any
 * type that is not cached. SetLicense and SetLicenses skip the core call when a license is invalid
 * or equal to the cached one. They update the cache only after the core call, and SetLicenses does
 * so only when the core returns Ok. Cache writes replace an immutable dictionary under a lock,
 * while reads use the current reference without locking.
 */
using PelriVel;
using PelriVel.Services;
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace CoreService
{
    public class LicenseManager : ILicenseManager, IInitializable
    {
        private ImmutableDictionary<LicenseType, DeviceLicense> _licences = ImmutableDictionary<LicenseType, DeviceLicense>.Empty;
        private readonly object _lockObject = new object();

        public ICoreService CoreService { get; }

        public LicenseManager(ICoreService coreService)
        {
            CoreService = coreService;
        }

        public async Task Initialize()
        {
            foreach(var type in (LicenseType[])Enum.GetValues(typeof(LicenseType)))
            {
                var license = await CoreService.GetLicense(type).ConfigureAwait(false);
                _licences = _licences.SetItem(type, license);
            }
        }

        public DeviceLicense GetLicense(LicenseType type)
        {
            if(_licences.TryGetValue(type, out var license))
            {
                return license;
            }

            return DeviceLicense.ExpiredLicense;
        }

        public void SetLicense(LicenseType type, DeviceLicense license)
        {
            if (!ShouldSetLicense(type, license))
            {
                return;
            }

            // The core service is updated first, then the local cache.
            CoreService.SetLicense(type, license);
            SetLocalLicense(type, license);
        }

        private void SetLocalLicense(LicenseType type, DeviceLicense license)
        {
            lock(_lockObject)
            {
                _licences = _licences.SetItem(type, license);
            }
        }

        public bool ShouldSetLicense(LicenseType type, DeviceLicense license)
        {
            if(!license.IsValid())
            {
                Logger.Info($"Try to set invalid {type} license, value: {license.Code}");
                return false;
            }

            var shouldSetLicense = true;
            if(_licences.TryGetValue(type, out var current))
            {
                // This comparison relies on DeviceLicense.Equals. When no license is cached for
                // the type, any valid license is accepted.
                shouldSetLicense = !license.Equals(current);
            }

            return shouldSetLicense;
        }

        public async Task<CoreCmdResult> SetLicenses(DateTimeOffset httpDate,
            DeviceLicense timeLicense, DeviceLicense syncLicense, DeviceLicense demoLicense)
        {
            // The batch is skipped only when all three licenses would be rejected. If any one is
            // new and valid, all three are sent and, on Ok, all three are cached.
            if (!ShouldSetLicense(LicenseType.Time, timeLicense) &&
                !ShouldSetLicense(LicenseType.Sync, syncLicense) &&
                !ShouldSetLicense(LicenseType.Demo, demoLicense))
            {
                return CoreCmdResult.Ok;
            }

            // The system clock is trusted only within one minute of the HTTP date. For example, a
            // 30-second gap uses the system time, while a 300-second gap, or exactly 60 seconds,
            // uses httpDate.
            var maxDateDifference = TimeSpan.FromMinutes(1);
            var systemDate = Utilities.UtcTime;
            var systemDateIsValid = Math.Abs((httpDate - systemDate).TotalSeconds) < maxDateDifference.TotalSeconds;
            var date = systemDateIsValid ? systemDate : httpDate;

            var result = await CoreService.SetLicenses(date, timeLicense, syncLicense, demoLicense).ConfigureAwait(false);
            if (result == CoreCmdResult.Ok)
            {
                SetLocalLicense(LicenseType.Time, timeLicense);
                SetLocalLicense(LicenseType.Sync, syncLicense);
                SetLocalLicense(LicenseType.Demo, demoLicense);
            }

            return result;
        }
    }
}
