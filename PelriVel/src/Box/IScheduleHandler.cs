/*
 * Initializable, disposable holder of the current read-only schedule and a flag saying whether it
 * is running.
 */
using System;
using PelriVel.PowerManagement;
using PelriVel.Services;

namespace PelriVel.Box
{
    public interface IScheduleHandler : IInitializable, IDisposable
    {
        IReadOnlySchedule CurrentSchedule { get; }

        bool IsScheduleRunning { get; }
    }
}
