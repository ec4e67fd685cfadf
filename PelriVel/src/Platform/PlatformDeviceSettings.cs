/*
 * Immutable device settings: a required device id, a client id, and commands and licenses looked
 * up by string key.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelriVel.Platform
{
    public sealed class PlatformDeviceSettings
    {
        public PlatformDeviceSettings(string deviceId, string clientId, IReadOnlyDictionary<string, PlatformCommand> commands, IReadOnlyDictionary<string, PlatformLicense> licenses)
        {
            // A null or empty device id is rejected; ClientId is not checked and may be null.
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new ArgumentException("message", nameof(deviceId));
            }

            DeviceId = deviceId;
            ClientId = clientId;
            Commands = commands ?? throw new ArgumentNullException(nameof(commands));
            Licenses = licenses ?? throw new ArgumentNullException(nameof(licenses));
        }

        public string DeviceId { get; }

        public string ClientId { get; }

        public IReadOnlyDictionary<string, PlatformCommand> Commands { get; }

        /// <summary>
        /// Mapped to the JSON property "features" rather than "licenses".
        /// </summary>
        [JsonProperty("features")]
        public IReadOnlyDictionary<string, PlatformLicense> Licenses { get; }
    }
}
