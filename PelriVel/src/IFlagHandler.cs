/*
 * Reads and sets a single boolean flag.
 */
namespace PelriVel
{
    public interface IFlagHandler
    {
        bool IsFlagActive { get; }
        void SetFlag(bool isActive);
    }
}
