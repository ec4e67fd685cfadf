/*
 * Gets and sets one DeviceLicense per LicenseType. SetLicenses passes time, sync and demo licenses
 * together with an HTTP date and returns a CoreCmdResult.
 */
using System;
using System.Threading.Tasks;
using PelriVel.Services;

namespace PelriVel
{
    public interface ILicenseManager : IInitializable
    {
        void SetLicense(LicenseType type, DeviceLicense license);
        DeviceLicense GetLicense(LicenseType type);
        Task<CoreCmdResult> SetLicenses(DateTimeOffset httpDate, DeviceLicense timeLicense, DeviceLicense syncLicense, DeviceLicense demoLicense);
    }
}
