/*
 * Shared constants: a request header name, a URI segment, a time format, network and service unit
 * names, package and file names, and default values. All are compile-time constants except
 * BroadcastDeviceList, a static readonly array.
 */
namespace PelriVel
{
    public static class Constants
    {
        public const string AuthHeaderName = "km-device-auth";
        public const string GetOnlineLogsUri = "onlinelogs";
        /// <summary>
        /// Month comes before day, and HH gives hours from 00 to 23.
        /// </summary>
        public const string PlatformTimeFormat = "MM/dd/yyyy HH:mm:ss";

        public const string ServiceNetworkSsid = "hcdfskjdfdfshkuid";
        public const string ServiceNetworkPassword = "SERVICE_NETWORK_PASSWORD";

        public const string PingInternetUri = "http://google.com";

        public const string DeviceBroadcastName = "H-R4294967295";

        public const string CrmPackageName = "welneren-crm";
        public const string CrmWebsitePackageName = "welneren-crm-website";

        public const string StationModeService = "wpa_supplicant@wlan0";
        public const string HotspotModeService = "wpa_supplicant-hotspot@wlan0";

        public const int DefaultChunkSizeKb = 1_000;

        public const string DefaultCrmPlaylistFilename = "playlist.txt";

        public const string MediaInfoBackupRepositoryPath = "temp-media-info.db";

        public const int DefaultMsLevelIndex = 1;
        public const int DefaultBrightnessValue = 100;

        /// <summary>
        /// The single element is taken from DeviceBroadcastName, so renaming that constant also
        /// changes this list.
        /// </summary>
        public static readonly string[] BroadcastDeviceList = {
            DeviceBroadcastName
        };
    }
}
