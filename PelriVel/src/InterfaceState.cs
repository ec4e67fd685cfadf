/*
 * Configuration states of an interface: not configured, configured or configuring.
 */
namespace PelriVel
{
    public enum InterfaceState
    {
        NotConfigured,

        Configured,

        Configuring
    }
}
