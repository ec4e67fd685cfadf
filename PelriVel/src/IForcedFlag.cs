/*
 * Exposes one read-only boolean, IsForced.
 */
namespace PelriVel
{
    public interface IForcedFlag
    {
        bool IsForced { get; }
    }
}
