/*
 * Immutable response carrying the player mode, written to JSON as its enum member name rather than
 * a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel.SingleApp
{
    public sealed class PlayerModeResponse
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public PlayerMode Mode { get; }

        public PlayerModeResponse(PlayerMode mode)
        {
            Mode = mode;
        }
    }
}
