/*
 * Supplies UTC time as a DateTimeOffset.
 */
using System;

namespace PelriVel
{
    public interface ITimeProvider
    {
        DateTimeOffset UtcTime { get; }
    }
}
