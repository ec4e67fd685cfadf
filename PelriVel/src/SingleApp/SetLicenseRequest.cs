/*
 * Immutable request mapping each LicenseType to an int value; the dictionary is kept as passed,
 * unvalidated.
 */
using System.Collections.Generic;

namespace PelriVel.SingleApp
{
    public sealed class SetLicenseRequest
    {
        public IReadOnlyDictionary<LicenseType, int> Licences { get; }

        public SetLicenseRequest(IReadOnlyDictionary<LicenseType, int> licences)
        {
            Licences = licences;
        }
    }
}
