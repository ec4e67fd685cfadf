/*
 * Immutable JSON request to play a playlist by id from a starting index, with an optional time and
 * optional target serial numbers; only the id is required.
 */
namespace PelriVel.SingleApp
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public sealed class PlayPlaylistRequest
    {
        public PlayPlaylistRequest(
            string id, 
            int index,
            DateTimeOffset? time = null, 
            IReadOnlyList<string> deviceSerialNumbers = null)
        {
            this.Id = id;
            // Index is stored without a range check, and a JSON payload that omits it binds to 0.
            this.Index = index;
            this.Time = time;
            this.DeviceSerialNumbers = deviceSerialNumbers;
        }
        
        [JsonProperty(Required = Required.Always)]
        public string Id { get; }
        
        public int Index { get; }
        
        public DateTimeOffset? Time { get; }
        
        public IReadOnlyList<string> DeviceSerialNumbers { get; }
    }
}
