/*
 * Disposable watcher whose ButtonReleasedEvent carries a TimeSpan argument.
 */
using System;

namespace PelriVel.Box
{
    public interface IResetButtonWatcher : IDisposable
    {
        event EventHandler<TimeSpan> ButtonReleasedEvent;
    }
}
