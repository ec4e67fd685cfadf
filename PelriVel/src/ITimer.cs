/*
 * Initializable source of the current time as a DateTimeOffset.
 */
using System;
using System.Threading;
using PelriVel.Services;

namespace PelriVel
{
    public interface ITimer : IInitializable
    {
        DateTimeOffset CurrentTime { get; }
    }
}
