/*
 * Media library contract. It enumerates media items and playlists, exposes image, media-info and
 * playlist-info repositories, and maps ids to core names and core names to paths. It adds,
 * deletes, reloads or clears content and reports the playing entity in plain or extended form. CRM
 * playlists have their own add and get calls with an optional id, IsUserPlaylist tests a playlist
 * path, and RestorePreviousPlaylist takes an optional time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PelriVel
{
    public interface IMediaLibrary
    {
        IEnumerable<IMediaItem> Media { get; }

        IEnumerable<IPlaylistItem> Playlists { get; }

        IMediaImageRepository MediaImageRepository { get; }

        IMediaInfoRepository MediaInfoRepository { get; }

        IPlaylistInfoRepository PlaylistInfoRepository { get; }

        string GetMediaItemPath(string coreName);

        string GetPlaylistCoreName(string id);

        string GetMediaItemCoreName(string id);

        void ClearAll();

        void Reload();

        IMediaItem GetMediaItem(string id);

        IPlaylistItem GetPlaylist(string id);

        Task<PlayingEntity> GetPlayingEntity();

        Task<ExtendedPlayingEntity> GetExtendedPlayingEntity();

        Task Delete(IReadOnlyCollection<IMediaItem> mediaItems);

        Task Delete(IReadOnlyCollection<IPlaylistItem> playlists);

        Task<IMediaItem> AddMediaItem(AddMediaItemArgs args);

        IMediaItem CreateEmptyMediaItem(string name, string id);

        IPlaylistItem AddPlaylist(string name, string id, IPlaylist playlist);

        IPlaylistItem AddCrmPlaylist(IPlaylist playlist, string id = null);

        IPlaylistItem GetCrmPlaylist(string id = null);

        Task RestorePreviousPlaylist(DateTimeOffset? time = null);

        void UpdateAdditionalInfo(IMediaItem media, string additionalInfo);

        bool IsUserPlaylist(string playlistPath);

        Task<bool> IsPlaying(PlaylistInfo playlist);
    }
}
