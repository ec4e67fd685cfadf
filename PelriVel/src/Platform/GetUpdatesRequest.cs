/*
 * Immutable request payload carrying the current firmware version and meta-package version
 * strings, set once in the constructor.
 */
namespace PelriVel.Platform
{
    public sealed class GetUpdatesRequest
    {
        public string FirmwareVersion { get; }
        public string MetaPackageVersion { get; }

        public GetUpdatesRequest(string firmwareVersion, string metaPackageVersion)
        {
            FirmwareVersion = firmwareVersion;
            MetaPackageVersion = metaPackageVersion;
        }
    }
}
