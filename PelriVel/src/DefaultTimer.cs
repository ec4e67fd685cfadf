/*
 * Reports wall-clock UTC time taken from Utilities. Initialization needs no work and completes at
 * once.
 */
using System;
using System.Threading.Tasks;
using PelriVel.Services;

namespace PelriVel
{
    public class DefaultTimer : ITimer, IInitializable
    {
        public DateTimeOffset CurrentTime => Utilities.UtcTime;
        public Task Initialize() => Task.CompletedTask;
    }
}
