/*
 * Supplies the current UTC time by reading Utilities.UtcTime on each access.
 */
using System;

namespace PelriVel
{
    public sealed class TimeProvider : ITimeProvider
    {
        public DateTimeOffset UtcTime => Utilities.UtcTime;
    }
}
