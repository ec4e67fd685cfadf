using System;
using System.CodeDom.Compiler;
using System.Diagnostics;

using Equals.Fody;

namespace PelriVel
{
    /// <summary>
    /// Equality covers the level value and all three colour components R, G and B.
    /// </summary>
    [AddEquals]
    public sealed class CoreBrightnessValue : IEquatable<CoreBrightnessValue>
    {
        public int Value { get; }

        public int R { get; }
        public int G { get; }
        public int B { get; }

        public CoreBrightnessValue(int value, int r, int g, int b)
        {
            Value = value;
            R = r;
            G = g;
            B = b;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(CoreBrightnessValue left, CoreBrightnessValue right)
        {
            if (!Equals(left.Value, right.Value)) return false;
            if (!Equals(left.R, right.R)) return false;
            if (!Equals(left.G, right.G)) return false;
            if (!Equals(left.B, right.B)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(CoreBrightnessValue other)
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
            return obj.GetType() == GetType() && EqualsInternal(this, (CoreBrightnessValue)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = (hash * 397) ^ this.Value.GetHashCode();
                hash = (hash * 397) ^ this.R.GetHashCode();
                hash = (hash * 397) ^ this.G.GetHashCode();
                hash = (hash * 397) ^ this.B.GetHashCode();
                return hash;
            }
        }
    }
}
