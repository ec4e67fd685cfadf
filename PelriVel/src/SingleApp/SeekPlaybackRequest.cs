/*
 * Immutable JSON request to seek playback to a position, with an optional time; the position is
 * required.
 */
namespace PelriVel.SingleApp
{
    using System;
    using Newtonsoft.Json;

    public sealed class SeekPlaybackRequest
    {
        /// <summary>
        /// Unlike the other requests, time has no default and must be passed, though null is
        /// accepted.
        /// </summary>
        public SeekPlaybackRequest(int position, DateTimeOffset? time)
        {
            this.Position = position;
            this.Time = time;
        }

        [JsonProperty(Required = Required.Always)]
        public int Position { get; }

        public DateTimeOffset? Time { get; }
    }
}
