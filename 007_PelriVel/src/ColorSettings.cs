using Newtonsoft.Json;
using System;

namespace PelriVel
{
    /// <summary>
    /// Each channel is a byte (0 to 255), and all three are required when deserialised from JSON.
    /// </summary>
    [Equals]
    public sealed class ColorSettings : IEquatable<ColorSettings>
    {
        [JsonProperty(Required = Required.Always)]
        public byte R { get; }

        [JsonProperty(Required = Required.Always)]
        public byte G { get; }

        [JsonProperty(Required = Required.Always)]
        public byte B { get; }

        public ColorSettings(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }
    }
}
