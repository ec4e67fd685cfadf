/*
 * Immutable platform command with an optional timestamp and expiry, both nullable longs, and its
 * payload kept as a raw JSON object.
 */
using Newtonsoft.Json.Linq;

namespace PelriVel.Platform
{
    public sealed class PlatformCommand
    {
        public PlatformCommand(long? timestamp, long? expireAt, JObject data)
        {
            Timestamp = timestamp;
            ExpireAt = expireAt;
            Data = data;
        }

        public long? Timestamp { get; }

        public long? ExpireAt { get; }

        public JObject Data { get; }
    }
}
