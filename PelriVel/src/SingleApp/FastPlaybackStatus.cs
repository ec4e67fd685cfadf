/*
 * Immutable flag reporting whether fast playback is active, fixed at construction.
 */
namespace PelriVel.SingleApp
{
    public sealed class FastPlaybackStatus
    {
        public bool IsActive { get; }

        public FastPlaybackStatus(bool isActive)
        {
            IsActive = isActive;
        }
    }
}
