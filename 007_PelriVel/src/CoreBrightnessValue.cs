using System;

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
    }
}
