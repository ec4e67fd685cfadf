/*
 * Immutable JSON request to play one media item by id, optionally only once and optionally at a
 * given time; only the id is required.
 */
namespace PelriVel.SingleApp
{
    using System;
    using Newtonsoft.Json;

    public sealed class PlayMediaRequest
    {
        public PlayMediaRequest(string id, bool playOnce, DateTimeOffset? time = null)
        {
            this.Id = id;
            this.PlayOnce = playOnce;
            this.Time = time;
        }
        
        [JsonProperty(Required = Required.Always)]
        public string Id { get; }
        
        public bool PlayOnce { get; }
        
        public DateTimeOffset? Time { get; }
    }
}
