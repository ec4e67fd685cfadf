/*
 * Outcome of starting a bootload: ok, busy or error.
 */
namespace PelriVel
{
    public enum StartBootloadStatus
    {
        Ok,
        Busy,
        Error
    }
}
