/*
 * A cache that can be emptied entirely or cleared of old items.
 */
namespace PelriVel
{
    public interface ICache
    {
        void Clear();
        void CleanUpOldItems();
    }
}
