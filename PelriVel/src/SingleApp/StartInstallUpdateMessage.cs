/*
 * Immutable message carrying the expected install duration as a TimeSpan, set once at
 * construction.
 */
using System;

namespace PelriVel.SingleApp
{
    public class StartInstallUpdateMessage
    {
        public TimeSpan ExpectedInstallTime { get; }

        public StartInstallUpdateMessage(TimeSpan expectedInstallTime)
        {
            ExpectedInstallTime = expectedInstallTime;
        }
    }
}
