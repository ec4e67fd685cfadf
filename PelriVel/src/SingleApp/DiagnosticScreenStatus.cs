/*
 * Immutable flag telling whether the diagnostic screen is active, set once at construction.
 */
namespace PelriVel.SingleApp
{
    public sealed class DiagnosticScreenStatus
    {
        public bool IsActive { get; }

        public DiagnosticScreenStatus(bool isActive)
        {
            IsActive = isActive;
        }
    }
}
