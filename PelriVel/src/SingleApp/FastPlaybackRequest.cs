/*
 * Immutable request to switch fast playback on or off with a step value; Json.NET rejects input
 * missing either field.
 */
using Newtonsoft.Json;

namespace PelriVel.SingleApp
{
    public sealed class FastPlaybackRequest
    {
        [JsonProperty(Required = Required.Always)]
        public int Step { get; }

        [JsonProperty(Required = Required.Always)]
        public bool Enabled { get; }

        public FastPlaybackRequest(bool enabled, int step)
        {
            Enabled = enabled;
            Step = step;
        }
    }
}
