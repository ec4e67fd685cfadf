/*
 * Frees space for the media library. A call can account for a new playlist and extra KB, limited
 * by a MediaLibraryCleanOption that defaults to AllMedia. IsCleanUpPossible takes the same
 * arguments and returns a CleanupPossibilityResult, and IsEnoughFreeSpace tests a KB amount.
 */
using System.Threading.Tasks;

namespace PelriVel
{
    public interface IMediaLibrarySpaceCleaner
    {
        Task<bool> CleanUp(IPlaylist newPlaylist = null, int extraSpaceKb = 0, MediaLibraryCleanOption cleanOption = MediaLibraryCleanOption.AllMedia);

        Task<CleanupPossibilityResult> IsCleanUpPossible(IPlaylist newPlaylist = null, int extraSpaceKb = 0, MediaLibraryCleanOption cleanOption = MediaLibraryCleanOption.AllMedia);

        bool IsEnoughFreeSpace(int extraSpaceKb);
    }

    /// <summary>
    /// Selects which media a clean-up may touch: all media, only CMS media or only player media.
    /// </summary>
    public enum MediaLibraryCleanOption
    {
        AllMedia,

        OnlyCmsMedia,

        OnlyPlayerMedia
    }
}
