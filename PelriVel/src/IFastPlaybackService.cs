/*
 * Setup turns fast playback on or off with a time step, which Step then exposes.
 */
using System;
using PelriVel.Services;

namespace PelriVel
{
    public interface IFastPlaybackService : IService, IInitializable
    {
        TimeSpan Step { get; }
        void Setup(bool enabled, TimeSpan step);
    }
}
