/*
 * Immutable request carrying a list of AppPackage entries; Json.NET rejects a payload whose
 * Packages is missing or null.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace PelriVel.SingleApp
{
    public sealed class SoftwareUpdateStatusRequest
    {
        [JsonProperty(Required = Required.Always)]
        public IReadOnlyList<AppPackage> Packages { get; }

        public SoftwareUpdateStatusRequest(IReadOnlyList<AppPackage> packages)
        {
            Packages = packages;
        }
    }
}
