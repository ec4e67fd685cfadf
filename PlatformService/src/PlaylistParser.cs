using System;
using System.IO;
using System.Linq;
using PelriVel;
using PelriVel.Platform;

namespace PlatformService
{
    /// <summary>
    /// Makes the device playlist of a platform playlist; platform media is stored under the CRM
    /// media folder, named by its media id.
    /// </summary>
    public class PlaylistParser : IPlaylistParser
    {
        public string CrmMediaSubPath { get; }

        public PlaylistParser(string crmMediaSubPath)
        {
            CrmMediaSubPath = crmMediaSubPath;
        }

        public IPlaylist Parse(PlatformPlaylist platformPlaylist)
        {
            return new Playlist(platformPlaylist.Items.Select(item => new PlaylistEntry(
                DateTimeOffset.TryParse(item.Start, out var start) ? start : DateTimeOffset.MinValue,
                GetCoreName(item),
                item.Repeats,
                0,
                "video",
                item.MediaId,
                item.CampaignId,
                (int)item.Media.Size,
                item.Media.Hash)));
        }

        /// <summary>
        /// Media "a1" named "promo.mp4" gives "crm/a1.mp4" for the sub path "crm".
        /// </summary>
        public string GetCoreName(PlatformPlaylistItem item)
            => $"{CrmMediaSubPath}/{item.MediaId}{Path.GetExtension(item.Media.Name)}";
    }
}
