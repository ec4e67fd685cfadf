/*
 * Immutable response reporting a playback time as a whole number of seconds.
 */
namespace PelriVel.SingleApp
{
    public sealed class PlaybackTimeResponse
    {
        public PlaybackTimeResponse(int seconds)
        {
            this.Seconds = seconds;
        }

        public int Seconds { get; }
    }
}
