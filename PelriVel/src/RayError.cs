using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

namespace PelriVel
{
    /// <summary>
    /// RayIndices lists which of the four rays carry the fault code.
    /// </summary>
    [Equals]
    public class RayError : IEquatable<RayError>
    {
        public CoreHardwareErrorCode Code { get; }
        public IReadOnlyList<int> RayIndices { get; }

        [JsonConstructor]
        public RayError(CoreHardwareErrorCode code, IReadOnlyList<int> rayIndices)
        {
            Code = code;
            RayIndices = rayIndices;
        }

        public RayError(CoreHardwareErrorCode code, int error)
        {
            var lightIndices = new List<int>();

            // Only the low four bits are read: error 0b1010 (10) gives indices 1 and 3, and higher
            // bits are ignored.
            for (int i = 0; i < 4; i++)
            {
                var hasError = ((error >> i) & 1) > 0;
                if (hasError)
                {
                    lightIndices.Add(i);
                }
            }

            Code = code;
            RayIndices = lightIndices;
        }

        /// <summary>
        /// Only these three hardware codes carry per-ray information.
        /// </summary>
        public static bool IsRayError(CoreHardwareErrorCode code) => code switch
        {
            CoreHardwareErrorCode.Error3vDropped => true,
            CoreHardwareErrorCode.Error5vDropped => true,
            CoreHardwareErrorCode.ErrorRayBreaked => true,
            _ => false
        };

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(RayError left, RayError right)
        {
            if (left.Code != right.Code) return false;
            if (left.RayIndices == null
                    ? right.RayIndices != null
                    : right.RayIndices == null || !left.RayIndices.SequenceEqual(right.RayIndices)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(RayError other)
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
            return obj.GetType() == GetType() && EqualsInternal(this, (RayError)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = (hash * 397) ^ this.Code.GetHashCode();
                if (RayIndices != null)
                {
                    foreach (var item in RayIndices)
                    {
                        hash = (hash * 397) ^ item.GetHashCode();
                    }
                }
                return hash;
            }
        }
    }
}
