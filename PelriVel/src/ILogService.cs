using System;
using PelriVel.Services;

namespace PelriVel
{
    /// <summary>
    /// The log manager run as a service, which also sends the logs to the platform.
    /// </summary>
    public interface ILogService : ILogManager, IService, IInitializable, IDisposable
    {
    }
}
