/*
 * Wraps netmask text that must pass `NetmaskStringAttribute` when it is built, so every instance
 * holds a valid value. Two instances are equal when their text matches exactly, ordinal and
 * case-sensitive.
 */
using System;

namespace PelriVel.Wifi
{
    public sealed class Netmask : IEquatable<Netmask>
    {
        public string Value { get; }

        public Netmask(string value)
        {
            // Validated once here; `Value` has no setter, so it cannot become invalid later.
            if (!NetmaskStringAttribute.IsValid(value))
                throw new ArgumentException("Netmask is invalid");
            Value = value;
        }

        public override string ToString() => Value;

        public bool Equals(Netmask other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return string.Equals(Value, other.Value);
        }

        public override bool Equals(object obj) => obj is Netmask other && Equals(other);

        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }
}
