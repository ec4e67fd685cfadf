/*
 * Immutable request listing device serial numbers; the list is stored as given, with no null or
 * empty check.
 */
using System.Collections.Generic;

namespace PelriVel.SingleApp
{
    public sealed class EraseUserContentRequest
    {
        public IReadOnlyList<string> DeviceSerialNumbers { get; }

        public EraseUserContentRequest(IReadOnlyList<string> deviceSerialNumbers)
        {
            DeviceSerialNumbers = deviceSerialNumbers;
        }
    }
}
