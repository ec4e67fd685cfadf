/*
 * Immutable firmware settings: a device model plus brightness and rpm lists. DeviceModel is
 * written to JSON as its enum name under the key label.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel
{
    public sealed class FirmwareSettings
    {
        [JsonConverter(typeof(StringEnumConverter)), JsonProperty("label")]
        public DeviceModel DeviceModel { get; }

        public IReadOnlyList<CoreBrightnessValue> Brightness { get; }

        public IReadOnlyList<int> Rpm { get; }

        public FirmwareSettings(DeviceModel deviceModel, IReadOnlyList<CoreBrightnessValue> brightness, IReadOnlyList<int> rpm)
        {
            DeviceModel = deviceModel;
            Brightness = brightness;
            Rpm = rpm;
        }

        /// <summary>
        /// The lists are empty rather than null, so callers can enumerate them without null checks.
        /// </summary>
        public static readonly FirmwareSettings EmptySettings = new FirmwareSettings(DeviceModel.MS, new CoreBrightnessValue[0], new int[0]);
    }
}
