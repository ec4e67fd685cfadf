/*
 * Holds configuration read from a JSON file: release, cache and update locations, the platform
 * URL, an optional device type, and nested sections for media, playlists, settings, Wi-Fi and
 * firmware. LoadFromFile reads the whole file and passes the text to Utilities.DeserializeJson. A
 * missing file and any read or parse exception both give null, so callers must check for null and
 * can only tell the cases apart through the log. The nested section classes are immutable holders
 * whose JSON names are mapped explicitly where they differ from the property names.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace PelriVel
{
  public class DistroConfig
  {
    public string Release { get; private set; }
    public string Cache { get; private set; }
    public string Updates { get; private set; }
    public string PlatformUrl { get; private set; }
    [JsonConverter(typeof(TolerantEnumConverter))]
    public DistroConfigDeviceType? DeviceType { get; private set; }
    public MediaDistroConfig Media { get; private set; }
    public PlaylistsDistroConfig Playlists { get; private set; }
    public SettingsDistroConfig Settings { get; private set; }
    public WifiDistroConfig Wifi { get; private set; }
    public FirmwareConfig Firmware { get; private set; }

    /// <summary>
    /// With no parameterless constructor, Json.NET builds the object through this constructor,
    /// matching parameter names to JSON keys, so keys absent from the file arrive as null.
    /// </summary>
    public DistroConfig(string release, string cache, string updates, string platformUrl,
      MediaDistroConfig media, PlaylistsDistroConfig playlists, SettingsDistroConfig settings, WifiDistroConfig wifi, FirmwareConfig firmware,
      DistroConfigDeviceType? deviceType)
    {
      Release = release;
      Cache = cache;
      Updates = updates;
      PlatformUrl = platformUrl;
      DeviceType = deviceType;
      Firmware = firmware;
      Media = media;
      Playlists = playlists;
      Settings = settings;
      Wifi = wifi;
    }

    public static DistroConfig LoadFromFile(string path)
    {
      // A missing file is not an error and is not logged; only read or parse failures reach the
      // log below.
      if (!File.Exists(path)) {
        return null;
      }

      try {
        var content = File.ReadAllText(path);
        return Utilities.DeserializeJson<DistroConfig>(content);
      }
      catch (Exception e) {
        // Only the exception message is logged, at info level, and the exception is swallowed
        // rather than rethrown.
        Logger.Info("Distro config error: {0}", e.Message);
        return null;
      }
    }
  }

  public class SettingsDistroConfig
  {
    public string Path { get; private set; }
    public string Serial { get; private set; }
    public string PlatformToken { get; private set; }

    public SettingsDistroConfig(string path, string serial, string platformToken)
    {
      Path = path;
      Serial = serial;
      PlatformToken = platformToken;
    }
  }

  public class MediaDistroConfig
  {
    public string Path { get; private set; }
    public string MediaCrm { get; private set; }

    public MediaDistroConfig(string path, string mediaCrm)
    {
      Path = path;
      MediaCrm = mediaCrm;
    }
  }

  public class PlaylistsDistroConfig
  {
    public string Path { get; private set; }
    [JsonProperty("playlistsCRM")]
    public string PlaylistsCrm { get; private set; }

    public PlaylistsDistroConfig(string path, string playlistsCrm)
    {
      Path = path;
      PlaylistsCrm = playlistsCrm;
    }
  }

  public class WifiDistroConfig
  {
    /// <summary>
    /// The JSON key "mode-n" contains a hyphen and cannot be a C# identifier, so it needs an
    /// explicit mapping.
    /// </summary>
    [JsonProperty("mode-n")]
    public bool EnableWifiNMode { get; private set; }

    public WifiDistroConfig(bool enableWifiNMode)
    {
      EnableWifiNMode = enableWifiNMode;
    }
  }

  public class FirmwareConfig
  {
    [JsonProperty("pic18f26")]
    public string Pic18f26Path { get; private set; }

    public FirmwareConfig(string pic18f26Path)
    {
      Pic18f26Path = pic18f26Path;
    }
  }
}
