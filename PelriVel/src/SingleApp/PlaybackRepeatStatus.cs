/*
 * Immutable flag reporting whether playback repeat is active, fixed at construction.
 */
namespace PelriVel.SingleApp
{
    public sealed class PlaybackRepeatStatus
    {
        public bool IsActive { get; }

        public PlaybackRepeatStatus(bool isActive)
        {
            IsActive = isActive;
        }
    }
}
