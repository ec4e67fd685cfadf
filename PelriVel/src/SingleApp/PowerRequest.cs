/*
 * Immutable JSON request that turns power on or off for the listed device serial numbers; Power is
 * required, while the list may be null.
 */
namespace PelriVel.SingleApp
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public sealed class PowerRequest
    {
        public PowerRequest(bool power, IReadOnlyList<string> deviceSerialNumbers)
        {
            this.Power = power;
            this.DeviceSerialNumbers = deviceSerialNumbers;
        }
        
        [JsonProperty(Required = Required.Always)]
        public bool Power { get; }
        
        public IReadOnlyList<string> DeviceSerialNumbers { get; }
    }
}
