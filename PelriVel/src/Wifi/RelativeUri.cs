/*
 * Wraps URI text checked once in the constructor and compared by exact text. Despite the name, the
 * check accepts absolute URIs as well as relative ones.
 */
using System;

namespace PelriVel.Wifi
{
    public sealed class RelativeUri : IEquatable<RelativeUri>
    {
        public string Value { get; }

        public RelativeUri(string value)
        {
            // Null or empty is rejected explicitly before the well-formedness test.
            if (string.IsNullOrEmpty(value) || !UriStringAttribute.IsValid(value))
                throw new ArgumentException("URI is invalid");
            Value = value;
        }

        public override string ToString() => Value;

        public bool Equals(RelativeUri other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return string.Equals(Value, other.Value);
        }

        public override bool Equals(object obj) => obj is RelativeUri other && Equals(other);

        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }
}
