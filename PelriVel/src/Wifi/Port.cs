using System;

namespace PelriVel.Wifi
{
    /// <summary>
    /// Immutable port number; equality and hashing use only Value, so equal numbers match as
    /// dictionary keys.
    /// </summary>
    public sealed class Port : IEquatable<Port>
    {
        public int Value { get; }

        public Port(int value)
        {
            // Every constructed Port holds a value PortAttribute.IsValid accepts; others throw
            // ArgumentException.
            if (!PortAttribute.IsValid(value)) throw new ArgumentException("Port is invalid");
            Value = value;
        }

        public override string ToString() => Value.ToString();

        private static bool EqualsInternal(Port left, Port right) => left.Value == right.Value;

        public bool Equals(Port other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            return EqualsInternal(this, other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Since the class is sealed, the type check fails only for non-Port objects.
            return GetType() == obj.GetType() && EqualsInternal(this, (Port)obj);
        }

        /// <summary>
        /// Hash is the number itself, matching EqualsInternal.
        /// </summary>
        public override int GetHashCode() => Value;
    }
}
