/*
 * Numbers the kinds of core messages, from cmd at 0 to tokenUpdate at 5.
 */
namespace PelriVel
{
    public enum CmdType
    {
        cmd = 0,
        mediaViewV2 = 1,
        log = 2,
        warning = 3,
        error = 4,
        tokenUpdate = 5
    }
}
