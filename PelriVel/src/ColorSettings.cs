using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;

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

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(ColorSettings left, ColorSettings right)
        {
            if (!Equals(left.R, right.R)) return false;
            if (!Equals(left.G, right.G)) return false;
            if (!Equals(left.B, right.B)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(ColorSettings other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return EqualsInternal(this, other);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && EqualsInternal(this, (ColorSettings)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = (hash * 397) ^ this.R.GetHashCode();
                hash = (hash * 397) ^ this.G.GetHashCode();
                hash = (hash * 397) ^ this.B.GetHashCode();
                return hash;
            }
        }
    }
}
