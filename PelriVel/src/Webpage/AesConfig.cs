/*
 * Pairs an AES key and IV and gives the pair value equality, so two configs holding the same bytes
 * compare equal and hash alike even when the arrays are different instances.
 */
using System;
using System.Linq;

namespace PelriVel.Webpage
{
    public sealed class AesConfig : IEquatable<AesConfig>
    {
        /// <summary>
        /// The arrays are stored and exposed as given; changing their contents changes the equality
        /// and hash code of an existing instance.
        /// </summary>
        public byte[] Key { get; }
        public byte[] IV { get; }

        public AesConfig(byte[] key, byte[] iv)
        {
            Key = key;
            IV = iv;
        }

        public bool Equals(AesConfig other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return BytesEqual(Key, other.Key) && BytesEqual(IV, other.IV);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The class is sealed, so the type test only rules out objects of other types.
            return GetType() == obj.GetType() && Equals((AesConfig)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 0;
                if (Key != null)
                {
                    foreach (byte value in Key)
                    {
                        // Key bytes and then IV bytes fold into one running hash; for Key {1, 2}
                        // and an empty IV: (0*397) XOR 1 = 1, then (1*397) XOR 2 = 399.
                        hash = (hash * 397) ^ value.GetHashCode();
                    }
                }

                if (IV != null)
                {
                    foreach (byte value in IV)
                    {
                        hash = (hash * 397) ^ value.GetHashCode();
                    }
                }

                return hash;
            }
        }

        private static bool BytesEqual(byte[] left, byte[] right)
        {
            // Two null arrays count as equal; null never equals a non-null array, not even an
            // empty one.
            if (left == null)
            {
                return right == null;
            }

            return right != null && left.SequenceEqual(right);
        }
    }
}
