/*
 * Frees storage for the media library by giving a space cleaner a list of file paths it must not
 * delete. CleanUp and IsCleanUpPossible each rebuild that list when they are called. The list is
 * built from the currently playing entity, an optional incoming playlist and the chosen clean
 * option, and is then passed with the requested extra kilobytes to the same cleaner.
 * IsEnoughFreeSpace asks the cleaner directly, without any list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using JetBrains.Annotations;
using PelriVel.Services;

namespace MediaLibrary
{
    public sealed class MediaLibrarySpaceCleaner : IMediaLibrarySpaceCleaner
    {
        public ISpaceCleaner SpaceCleaner { get; }

        public IMediaLibrary MediaLibrary { get;  }

        public MediaLibrarySpaceCleaner(ISpaceCleaner spaceCleaner, IMediaLibrary mediaLibrary)
        {
            SpaceCleaner = spaceCleaner;
            MediaLibrary = mediaLibrary;
        }

        public async Task<bool> CleanUp(IPlaylist newPlaylist = null, int extraSpaceKb = 0, MediaLibraryCleanOption cleanOption = MediaLibraryCleanOption.AllMedia)
        {
            Logger.Info($"Media library clean up, need extra {extraSpaceKb} Kb");
            // The protected list is computed before the cleaner runs, so media playing now or
            // about to be played is kept out of deletion.
            var blacklist = await GetSpaceCleanerBlacklist(newPlaylist, cleanOption).ConfigureAwait(false);
            var result = SpaceCleaner.CleanUp(blacklist, extraSpaceKb);
            return result;
        }

        public async Task<CleanupPossibilityResult> IsCleanUpPossible(IPlaylist newPlaylist = null, int extraSpaceKb = 0 , MediaLibraryCleanOption cleanOption = MediaLibraryCleanOption.AllMedia)
        {
            var blacklist = await GetSpaceCleanerBlacklist(newPlaylist, cleanOption).ConfigureAwait(false);
            var result = SpaceCleaner.IsCleanUpPossible(blacklist, extraSpaceKb);
            return result;
        }

        public bool IsEnoughFreeSpace(int extraSpaceKb)
        {
            var result = SpaceCleaner.IsEnoughFreeSpace(extraSpaceKb);
            return result;
        }

        private async Task<List<string>> GetSpaceCleanerBlacklist([CanBeNull]IPlaylist newPlaylist, MediaLibraryCleanOption cleanOption)
        {

            var blacklistNames = new List<string>();
            var playingEntity = await MediaLibrary.GetPlayingEntity().ConfigureAwait(false);
            // A playlist protects all of its entries. Any other entity type is looked up as a
            // single media item with the same id. A playlist that is not found, or an item that
            // does not exist, adds nothing.
            if (playingEntity.EntityType.Equals(PlayingEntityType.Playlist))
            {
                var currentPlaylist = MediaLibrary.GetPlaylist(playingEntity.Id);
                var currentPlaylistEntries = currentPlaylist?.Playlist.Entries.Select(e => e.CoreName);
                if (currentPlaylistEntries != null)
                {
                    blacklistNames.AddRange(currentPlaylistEntries);
                }
            }
            else
            {
                var item =  MediaLibrary.GetMediaItem(playingEntity.Id);
                if (item != null && item.Exists)
                {
                    blacklistNames.Add(item.CoreName);
                }
            }

            // Entries of the playlist about to be set are protected too, so freeing space for it
            // cannot delete its own files.
            if (newPlaylist != null)
            {
                var newPlaylistEntries = newPlaylist.Entries.Select(e => e.CoreName);
                blacklistNames.AddRange(newPlaylistEntries);
            }

            // OnlyCmsMedia protects all user media so only CRM media can be freed; OnlyPlayerMedia
            // does the reverse. AllMedia adds nothing here.
            switch (cleanOption)
            {
                case MediaLibraryCleanOption.OnlyCmsMedia:
                    blacklistNames.AddRange(MediaLibrary.Media.Where(m => m.IsUserMedia).Select(m => m.CoreName));
                    break;
                case MediaLibraryCleanOption.OnlyPlayerMedia:
                    blacklistNames.AddRange(MediaLibrary.Media.Where(m => !m.IsUserMedia).Select(m => m.CoreName));
                    break;
            }

            // Names are de-duplicated before they are mapped to paths. For example, playing
            // entries a and b plus new entries b and c give three paths, for a, b and c.
            var result = blacklistNames
                .Distinct()
                .Select(MediaLibrary.GetMediaItemPath)
                .ToList();

            return result;
        }
    }
}
