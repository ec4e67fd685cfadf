/*
 * An immutable package record made of a name and a version. Two instances are equal when both
 * fields match ordinally, and the hash code mixes the same two fields, so equal instances work as
 * dictionary keys and set members.
 */
using System;

namespace PelriVel
{
    public class DefaultPackageInfo : IPackageInfo, IEquatable<DefaultPackageInfo>
    {
        public string Name { get; }

        public string Version { get; }
        
        public DefaultPackageInfo(string name, string version)
        {
            Name = name;
            Version = version;
        }

        private static bool EqualsInternal(DefaultPackageInfo left, DefaultPackageInfo right) =>
            string.Equals(left.Name, right.Name) && string.Equals(left.Version, right.Version);

        public virtual bool Equals(DefaultPackageInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return EqualsInternal(this, other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // This overload also requires the exact same runtime type, so an instance of a
            // subclass never equals a base instance here, even when the fields match.
            return obj.GetType() == GetType() && EqualsInternal(this, (DefaultPackageInfo) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Name != null ? Name.GetHashCode() : 0;
                // Multiplying by 397 before the XOR keeps swapped pairs such as ("a","b") and
                // ("b","a") from hashing alike. A null field contributes 0.
                hashCode = (hashCode * 397) ^ (Version != null ? Version.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
