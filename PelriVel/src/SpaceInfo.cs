/*
 * Pairs a free and a total amount as an immutable integer value whose equality and hashing use
 * both fields; the constructor stores them as given.
 */
using System;

namespace PelriVel
{
    public readonly struct SpaceInfo : IEquatable<SpaceInfo>
    {
        public int Free { get; }

        public int Total { get; }

        public SpaceInfo(int free, int total)
        {
            Free = free;
            Total = total;
        }

        public override bool Equals(object obj) => obj is SpaceInfo other && Equals(other);

        /// <summary>
        /// Folds in Free before Total, so swapped values such as (1, 2) and (2, 1) usually hash
        /// differently.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -563899696;
            hashCode = hashCode * -1521134295 + Free.GetHashCode();
            hashCode = hashCode * -1521134295 + Total.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(SpaceInfo left, SpaceInfo right) => left.Equals(right);

        public static bool operator !=(SpaceInfo left, SpaceInfo right) => !(left == right);

        public bool Equals(SpaceInfo other) => Free == other.Free && Total == other.Total;
    }
}
