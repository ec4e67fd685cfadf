/*
 * Immutable volume value; Json.NET refuses input that lacks Volume, and no range check is applied.
 */
using Newtonsoft.Json;

namespace PelriVel.SingleApp
{
    public sealed class VolumeMessage
    {
        [JsonProperty(Required = Required.Always)]
        public int Volume { get; }

        public VolumeMessage(int volume)
        {
            Volume = volume;
        }
    }
}
