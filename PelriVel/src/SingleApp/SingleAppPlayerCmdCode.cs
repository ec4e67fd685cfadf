/*
 * Player commands with implicit values 0 to 4 in declaration order.
 */
namespace PelriVel.SingleApp
{
    public enum SingleAppPlayerCmdCode
    {
        Play,
        Pause,
        Stop,
        Next,
        Previous
    }
}
