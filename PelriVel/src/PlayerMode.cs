/*
 * Player states Play, Stop and Pause; Play is the zero default.
 */
namespace PelriVel
{
    public enum PlayerMode
    {
        Play,

        Stop,

        Pause
    }
}
