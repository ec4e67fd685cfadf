/*
 * Classifies media as user, service or diagnostic.
 */
namespace PelriVel
{
    public enum MediaKind
    {
        User,

        Service,

        Diagnostic
    }
}
