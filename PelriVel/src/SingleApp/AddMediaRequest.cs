/*
 * Immutable request naming a media item by name and id, with an optional hash; Json.NET rejects
 * input missing Name or Id.
 */
using Newtonsoft.Json;

namespace PelriVel.SingleApp
{
    public sealed class AddMediaRequest
    {
        [JsonProperty(Required = Required.Always)]
        public string Name { get; }

        [JsonProperty(Required = Required.Always)]
        public string Id { get; }

        /// <summary>
        /// Hash is not marked required, so a payload without it deserializes with Hash left null.
        /// </summary>
        public string Hash { get; }

        public AddMediaRequest(string name, string id, string hash)
        {
            Name = name;
            Id = id;
            Hash = hash;
        }
    }
}
