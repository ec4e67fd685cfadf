using Newtonsoft.Json;
using System;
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
    }
}
