/*
 * Exposes the current UpdateStatus value.
 */
namespace PelriVel
{
    public interface IUpdateStatusProvider
    {
        UpdateStatus UpdateStatus { get; }
    }
}
