/*
 * Exposes a nullable target speed and the allowed speeds, sets the user speed in RPM, and reads a
 * speed that may be null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PelriVel.Services;

namespace PelriVel
{
    public interface IEngineSpeedController : IInitializable
    {
        int? TargetEngineSpeed { get; }
        IReadOnlyList<int> AvailableEngineSpeeds { get; }
        Task<CoreCmdResult> SetUserEngineSpeed(int engineSpeedRpm);
        Task<float?> GetEngineSpeed();
    }
}
