/*
 * Drives playback on one device or a wall of devices by forwarding commands to the core service.
 * It also keeps a local view of player mode, volume, the repeat flag, diagnostic screen state and
 * the kind of media shown. Most public commands resolve optional device serial numbers through the
 * wall manager and reject a null device list or a time already in the past. They then resume a
 * paused player with a Play command and update local state before calling the core.
 * SendPlayerCommand is the shared path that keeps PlayerMode in step with the commands it sends,
 * and Volume stays zero until Initialize has run.
 */
using System;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Box;
using PelriVel.Services;
using PelriVel.Wifi;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Diagnostics;

namespace MediaLibrary
{
    public class MediaPlayer : IMediaPlayer, IInitializable
    {
        public ICoreService CoreService { get; }

        [UsedImplicitly]
        public IWallManager WallManager { get; }

        [UsedImplicitly]
        public IWifiModeProvider WifiModeProvider { get; }

        [UsedImplicitly]
        public IFastPlaybackService FastPlaybackService { get; }

        [UsedImplicitly]
        public IDeviceTypeProvider DeviceTypeProvider { get; }

        // Fields

        private readonly DiagnosticScreenState _diagnosticScreenState;

        // Properties

        public MediaKind CurrentMediaKind { get; private set; }

        public PlayerMode PlayerMode { get; private set; }

        /// <summary>
        /// Kept on the 0–100 scale that SetVolume accepts, while the values exchanged with the core
        /// are three times larger.
        /// </summary>
        public int Volume { get; private set; }

        public bool IsDiagnosticScreenActive => _diagnosticScreenState.IsDiagnosticScreenActive;

        public bool IsFastPlaybackActive => FastPlaybackService.IsRunning;

        public bool IsPlaybackRepeatActive { get; private set; }

        public MediaPlayer(
            ICoreService coreService,
            IWallManager wallManager,
            IWifiModeProvider wifiModeProvider,
            IFastPlaybackService fastPlaybackService, IDeviceTypeProvider deviceTypeProvider)
        {
            // The media kind starts as User, and PlayerMode keeps its enum default until a command
            // changes it.
            _diagnosticScreenState = new DiagnosticScreenState();
            CurrentMediaKind = MediaKind.User;
            FastPlaybackService = fastPlaybackService;
            DeviceTypeProvider = deviceTypeProvider;
            WifiModeProvider = wifiModeProvider;
            WallManager = wallManager;
            CoreService = coreService;
        }

        public async Task Initialize()
        {
            // Integer division maps the core value back to the local scale: a core volume of 150
            // gives 50, and so does 151.
            Volume = await CoreService.GetVolume().ConfigureAwait(false) / 3;
        }

        public void SetFastPlaybackMode(bool enabled, TimeSpan step)
        {
            FastPlaybackService.Setup(enabled, step);
        }

        public bool IsChildDiagnosticScreenActive(string deviceSerialNumber)
        {
            var active = _diagnosticScreenState.IsChildDiagnosticScreenActive(deviceSerialNumber);
            return active;
        }

        // Services' responses 
        private Result WrongDeviceListParamResult()
        {
            // Shared failure for every method that gets a null device list from the wall manager.
            // It is logged as a warning and returned as InvalidArgument rather than thrown.
            var warningMessage = "Can't use deviceSerialNumbers with Solo device";
            Logger.Warn(warningMessage);

            var warningResult = Result.Fail(ApiErrors.InvalidArgument, warningMessage);
            return warningResult;
        }

        
        private Result WrongTimeParamResult()
        {
            var warningMessage = "Error: time parameter is already in the past";
            Logger.Warn(warningMessage);

            var warningResult = Result.Fail(ApiErrors.InvalidArgument, warningMessage);
            return warningResult;
        }

        public async Task<Result> PlayMedia([NotNull] IMediaItem mediaItem, bool playOnce, DateTimeOffset? time = null)
        {
            // A null or missing item fails with InvalidArgument instead of throwing, despite the
            // NotNull annotation.
            if (mediaItem == null || !mediaItem.Exists)
            {
                var warningMessage = "Can't play media that does not exist";
                Logger.Warn(warningMessage);

                var warningResult = Result.Fail(ApiErrors.InvalidArgument, warningMessage);
                return warningResult;
            }

            // When time is null the lifted comparison is false, so immediate playback passes and
            // only a concrete past time is rejected.
            if (time < Utilities.UtcTime)
            {
                return WrongTimeParamResult();
            }

            // resume player if it was paused to unblock media playback on screen
            if (PlayerMode == PlayerMode.Pause)
            {
                await SendPlayerCommand(PlayerCommand.Play).ConfigureAwait(false);
            }

            // The kind is set before the core call and stays User even if the core then reports a
            // failure.
            CurrentMediaKind = MediaKind.User;

            // Play-once goes straight to the core and leaves PlayerMode as the optional resume set
            // it. The looping path goes through SendPlayerCommand, which marks the player as
            // playing.
            if (playOnce)
            {
                var coreResult = await CoreService.PlayMediaOnce(mediaItem.CoreName, time).ConfigureAwait(false);
                return coreResult.ToResult();
            }
            else
            {
                var cmd = PlayerCommand.PlaySingleMedia(mediaItem.CoreName);
                return await SendPlayerCommand(cmd, time).ConfigureAwait(false);
            }
        }

        public async Task<Result> PlayPlaylist([NotNull] IPlaylistItem playlist, int index, DateTimeOffset? time = null, IEnumerable<string> deviceSerialNumbers = null)
        {
            if (playlist == null)
            {
                Logger.Warn("Trying to play playlist that does not exist");
                return Result.Fail(ApiErrors.InvalidArgument, "Trying to play playlist that does not exist");
            }

            var deviceList = WallManager.ProcessDeviceList(deviceSerialNumbers);
            if (deviceList == null)
            {
                return WrongDeviceListParamResult();
            }
            
            if (time < Utilities.UtcTime)
            {
                return WrongTimeParamResult();
            }

            // Clears the local diagnostic screen flag for the targeted devices before any command
            // is sent.
            _diagnosticScreenState.ToggleDiagnosticScreen(false, deviceList.SaveDeviceList);

            // resume player if it was paused to unblock media playback on screen
            if (PlayerMode == PlayerMode.Pause)
            {
                // The resume uses the same serial numbers, so only the targeted devices are
                // unpaused.
                await SendPlayerCommand(PlayerCommand.Play, null, deviceSerialNumbers).ConfigureAwait(false);
            }

            PlayerMode = PlayerMode.Play;
            // Starting a playlist turns repeat off, both locally and in the core, before the new
            // playlist is set.
            if (IsPlaybackRepeatActive)
            {
                TogglePlaybackRepeat(false);
            }
            CurrentMediaKind = MediaKind.User;
            // index picks the entry to start from and is passed to the core without a range check
            // here.
            var coreResult = await CoreService.SetPlaylist(playlist.Info.CoreName, time, index, deviceList.CoreDeviceList).ConfigureAwait(false);
            return coreResult.ToResult();
        }

        public async Task<Result> SendPlayerCommand([NotNull] PlayerCommand command, DateTimeOffset? time = null, IEnumerable<string> deviceSerialNumbers = null)
        {
            var deviceList = WallManager.ProcessDeviceList(deviceSerialNumbers);
            if (deviceList == null)
            {
                return WrongDeviceListParamResult();
            }


            if (time < Utilities.UtcTime)
            {
                return WrongTimeParamResult();
            }

            //  Unpausing before the commands
            if ((command == PlayerCommand.NextVideo || command == PlayerCommand.PreviousVideo) && PlayerMode != PlayerMode.Play)
            {
                await SendPlayerCommand(PlayerCommand.Play, null, deviceSerialNumbers).ConfigureAwait(false);
            }
            // Update Player Mode
            if (command.Name == PlayerCommand.PlaySingleMedia("").Name)
            {
                PlayerMode = PlayerMode.Play;
            }
            else if (command == PlayerCommand.Play)
            {
                PlayerMode = PlayerMode.Play;
            }
            else if (command == PlayerCommand.Pause)
            {
                PlayerMode = PlayerMode.Pause;
            }
            else if (command == PlayerCommand.Stop)
            {
                PlayerMode = PlayerMode.Stop;
            }

            // Any other command, such as a volume change, leaves PlayerMode as it was. The mode
            // has already been updated even if this core call fails.
            var coreResult = await CoreService.SendPlayerCommand(command, time, deviceList.CoreDeviceList).ConfigureAwait(false);
            return coreResult.ToResult();
        }
        public async Task<Result> SetVolume(int value)
        {
            Trace.Assert(value >= 0 && value <= 100);
            // A value of 100 is sent to the core as 300. Volume changes only when the command
            // succeeds, so a failed send keeps the old value.
            var result = await SendPlayerCommand(PlayerCommand.SetVolume(value * 3)).ConfigureAwait(false);
            if (result.IsOk)
            {
                Volume = value;
            }
            return result;
        }

        public async Task<CoreCmdResult> ToggleDiagnosticScreen(bool isActive, IEnumerable<string> deviceSerialNumbers = null)
        {
            var deviceList = WallManager.ProcessDeviceList(deviceSerialNumbers);
            if (deviceList == null)
            {
                return CoreCmdResult.InvalidArgument;
            }

            // resume player if it was paused to unblock media playback on screen
            if (PlayerMode == PlayerMode.Pause)
            {
                await SendPlayerCommand(PlayerCommand.Play, null, deviceSerialNumbers).ConfigureAwait(false);
            }

            // On a Solo device, asking for the state already shown returns Ok without calling the
            // core, though a paused player has still been resumed above.
            if (DeviceTypeProvider.DeviceType == DeviceType.Solo && _diagnosticScreenState.IsDiagnosticScreenActive == isActive)
                return CoreCmdResult.Ok;

            _diagnosticScreenState.ToggleDiagnosticScreen(isActive, deviceList.SaveDeviceList);
            var result = await CoreService.ToggleDiagnosticScreen(isActive, deviceList.CoreDeviceList).ConfigureAwait(false);
            // CurrentMediaKind follows only a toggle sent without serial numbers. When the screen
            // is turned off, the core is asked what now plays: a playlist means User media, and
            // anything else means Service media.
            if (deviceSerialNumbers == null)
            {
                if (isActive)
                {
                    CurrentMediaKind = MediaKind.Diagnostic;
                }
                else
                {
                    var playingEntity = await CoreService.GetPlayingEntity().ConfigureAwait(false);
                    if (playingEntity.EntityType == PlayingEntityType.Playlist)
                    {
                        CurrentMediaKind = MediaKind.User;
                    }
                    else
                    {
                        CurrentMediaKind = MediaKind.Service;
                    }
                }                
            }

            return result;
        }

        public void TogglePlaybackRepeat(bool active)
        {
            // Sets the local flag before calling the core and does not inspect any result from it.
            IsPlaybackRepeatActive = active;
            CoreService.TogglePlaybackRepeat(active);
        }

        /// <summary>
        /// Success, WaitingScreen and UnknownError require a media kind of their matching type and throw
        /// otherwise; other service media types accept any value, including null.
        /// </summary>
        private void ValidateMediaKind(CoreServiceMediaType serviceMediaType, IMediaKind mediaKind)
        {
            if (serviceMediaType == CoreServiceMediaType.Success ||
                serviceMediaType == CoreServiceMediaType.WaitingScreen || 
                serviceMediaType == CoreServiceMediaType.UnknownError)
            {
                // The null check comes first so that a missing kind throws NullReferenceException,
                // where the type tests below would otherwise reject null with ArgumentException.
                if (mediaKind == null)
                {
                    throw new NullReferenceException($"Play service media error: Media kind can't be null with {serviceMediaType} service media");
                }
            }
            if (serviceMediaType == CoreServiceMediaType.Success)
            {
                if (!(mediaKind is SuccessMediaKind))
                {
                    throw new ArgumentException($"Play service media error: Media kind should has {typeof(SuccessMediaKind)} type");
                }
            }
            if (serviceMediaType == CoreServiceMediaType.WaitingScreen)
            {
                if (!(mediaKind is WaitMediaKind))
                {
                    throw new ArgumentException($"Play service media error: Media kind should has {typeof(WaitMediaKind)} type");
                }
            }
            if (serviceMediaType == CoreServiceMediaType.UnknownError)
            {
                if (!(mediaKind is ErrorMediaKind))
                {
                    throw new ArgumentException($"Play service media error: Media kind should has {typeof(ErrorMediaKind)} type");
                }
            }
        }

        public void PlayServiceMedia(CoreServiceMediaType serviceMediaType, [CanBeNull]IMediaKind mediaKind = null)
        {
            // Validation runs before any state change, so a rejected kind leaves CurrentMediaKind
            // and the diagnostic screen state untouched.
            ValidateMediaKind(serviceMediaType, mediaKind);
            CurrentMediaKind = MediaKind.Service;
            // Service media clears the diagnostic screen state for the broadcast device list, not
            // for a chosen subset.
            _diagnosticScreenState.ToggleDiagnosticScreen(false, Constants.BroadcastDeviceList);
            CoreService.PlayServiceMedia(serviceMediaType, mediaKind);
        }

        public void PlayDefaultServiceMedia()
        {
            // Hotspot mode shows the Wi-Fi host screen and station mode shows the diagnostic
            // screen. No kind is passed, which ValidateMediaKind accepts for these two types, and
            // any other mode throws.
            switch (WifiModeProvider.Mode)
            {
                case WifiMode.Hotspot:
                    PlayServiceMedia(CoreServiceMediaType.WifiHost);
                    break;
                case WifiMode.Station:
                    PlayServiceMedia(CoreServiceMediaType.DiagnosticScreen);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unknown {nameof(WifiMode)} value: {WifiModeProvider.Mode}");
            }
        }

        public Task<TimeSpan> GetMediaPlaybackTime()
        {
            return CoreService.GetMediaPlaybackTime();
        }

        public void Seek(TimeSpan position, DateTimeOffset? time = null)
        {
            CoreService.Seek(position, time);
        }

        public void PlayCrmPlaylist()
        {
            // Sets the kind and starts the core's CRM playlist before clearing the diagnostic
            // screen state for all devices. PlayerMode is not changed here.
            CurrentMediaKind = MediaKind.User;
            CoreService.SetCrmPlaylist();
            _diagnosticScreenState.ToggleDiagnosticScreen(false, Constants.BroadcastDeviceList);
        }
    }
}
