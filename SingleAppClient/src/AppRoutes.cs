/*
 * Defines the client's route names as public string constants. Each constant holds a value spelled
 * exactly like its field name. The class has no state and no behaviour beyond these literals.
 */
namespace SingleAppClient
{
  /// <summary>
  /// The class is static and has only const members, so it can't be instantiated and every value is
  /// a compile-time literal. C# copies const values into each assembly that uses them, so a changed
  /// value reaches other assemblies only after they are rebuilt.
  /// </summary>
  public static class AppRoutes
  {
    /// <summary>
    /// Each value matches its field name character for character, e.g. Activate is "Activate". New
    /// entries follow the same pattern, with the value equal to the name.
    /// </summary>
    public const string Activate = "Activate";
    public const string ActivationResult = "ActivationResult";
    public const string AnalyticArchive = "AnalyticArchive";
    public const string AnalyticArchives = "AnalyticArchives";
    public const string AnalyticArchiveIdentifiers = "AnalyticArchiveIdentifiers";
    public const string ApplyPlayerCmd = "ApplyPlayerCmd";
    public const string DeviceInfo = "DeviceInfo";
    public const string DevicePower = "DevicePower";
    public const string DevicePublicInfo = "DevicePublicInfo";
    public const string DiagnosticScreenActive = "DiagnosticScreenActive";
    public const string DiagnosticScreenStatus = "DiagnosticScreenStatus";
    public const string EnginePower = "EnginePower";
    public const string FastPlaybackMode = "FastPlaybackMode";
    public const string FastPlaybackStatus = "FastPlaybackStatus";
    public const string KnownNetworks = "KnownNetworks";
    public const string License = "License";
    public const string LogArchive = "LogArchive";
    public const string LogArchives = "LogArchives";
    public const string LogArchiveIdentifiers = "LogArchiveIdentifiers";
    public const string Media = "Media";
    public const string MediaImage = "MediaImage";
    public const string MediaList = "MediaList";
    public const string UserContent = "UserContent";
    public const string Mode = "Mode";
    public const string Network = "Network";
    public const string PinCode = "PinCode";
    public const string Playlist = "Playlist";
    public const string Playlists = "Playlists";
    public const string PlayMedia = "PlayMedia";
    public const string PlayerMode = "PlayerMode";
    public const string PlayPlaylist = "PlayPlaylist";
    public const string PlaybackTime = "PlaybackTime";
    public const string PlayingEntity = "PlayingEntity";
    public const string PlaybackRepeat = "PlaybackRepeat";
    public const string PlaybackRepeatStatus = "PlaybackRepeatStatus";
    public const string RestorePlaylist = "RestorePlaylist";
    public const string RotateScreen = "RotateScreen";
    public const string SeekPlayback = "SeekPlayback";
    public const string SoftwareUpdateStatus = "SoftwareUpdateStatus";
    public const string Volume = "Volume";
    public const string WallConfiguration = "WallConfiguration";
    public const string WallStatus = "WallStatus";
    /// <summary>
    /// The list is not alphabetical: entries from ActivateWall onward come after the sorted block,
    /// so look routes up by name rather than by position.
    /// </summary>
    public const string ActivateWall = "ActivateWall";
    public const string WifiMode = "WifiMode";
    public const string MediaAdditionalInfo = "MediaAdditionalInfo";
    public const string Brightness = "Brightness";
    public const string ColorSettings = "ColorSettings";
    public const string CustomCmsSettings = "CustomCmsSettings";
    public const string EngineSpeed = "EngineSpeed";
    public const string WebmanagerAuthToken = "WebmanagerAuthToken";
  }
}
