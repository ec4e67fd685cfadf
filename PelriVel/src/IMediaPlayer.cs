/*
 * Initializable player contract. It reports mode, media kind, volume and the diagnostic,
 * fast-playback and repeat flags. It plays media, playlists, the CRM playlist or service media,
 * and it seeks, sets volume and toggles screens. PlayMedia, PlayPlaylist, SendPlayerCommand and
 * Seek take an optional DateTimeOffset time. PlayPlaylist, SendPlayerCommand and
 * ToggleDiagnosticScreen can target device serial numbers, which default to null. Async calls
 * return Result or CoreCmdResult.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelriVel.Services;

namespace PelriVel
{
    public interface IMediaPlayer : IInitializable
    {
	    PlayerMode PlayerMode { get; }

        MediaKind CurrentMediaKind { get; }

        int Volume { get; }

        bool IsDiagnosticScreenActive { get; }

        bool IsFastPlaybackActive { get; }

        bool IsPlaybackRepeatActive { get; }

        bool IsChildDiagnosticScreenActive(string deviceSerialNumber);

        void SetFastPlaybackMode(bool enabled, TimeSpan step);

        Task<Result> PlayMedia(IMediaItem mediaItem, bool playOnce, DateTimeOffset? time = null);

        Task<Result> PlayPlaylist(IPlaylistItem playlist, int index, DateTimeOffset? time = null, IEnumerable<string> deviceSerialNumbers = null);

        void PlayCrmPlaylist();

        Task<Result> SendPlayerCommand(PlayerCommand command, DateTimeOffset? time = null, IEnumerable<string> deviceSerialNumbers = null);

        void PlayServiceMedia(CoreServiceMediaType serviceMediaType, IMediaKind mediaKind = null);

        void PlayDefaultServiceMedia();

        Task<Result> SetVolume(int value);

        Task<CoreCmdResult> ToggleDiagnosticScreen(bool isActive, IEnumerable<string> deviceSerialNumbers = null);

        void TogglePlaybackRepeat(bool active);

        Task<TimeSpan> GetMediaPlaybackTime();

        void Seek(TimeSpan position, DateTimeOffset? time = null);
    }
}
