/*
 * Tells whether a connection to the core exists.
 */
namespace PelriVel
{
    public interface ICoreStatusProvider
    {
        bool IsCoreConnected { get; }
    }
}
