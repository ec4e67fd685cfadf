/*
 * Exposes hardware error codes and ray errors as separate read-only lists.
 */
using System.Collections.Generic;

namespace PelriVel
{
    public interface IHardwareErrorManager
    {
        IReadOnlyList<CoreHardwareErrorCode> HardwareErrors { get; }
        IReadOnlyList<RayError> RayErrors { get; }
    }
}
