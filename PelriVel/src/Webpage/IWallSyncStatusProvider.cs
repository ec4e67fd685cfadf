/*
 * Reports whether the wall is synced.
 */
namespace PelriVel.Webpage
{
    public interface IWallSyncStatusProvider
    {
        bool IsWallSynced();
    }
}
