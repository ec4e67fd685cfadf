/*
 * Holds the URL paths the settings web server matches against, grouped by the device feature each
 * serves. Handlers pair a path with an HTTP method through RouteParser.GetRouteKey and compare it
 * with the parsed request route, as the encrypted-session handler does with StartEncryptedSession
 * and POST. Values are const, so they are compiled into code that references them, and other
 * assemblies must be rebuilt after a change.
 */
namespace SettingsWebServer
{
    public static class WebpageRoutes
    {
        // Common
        public const string Login = "/log-in";
        /// <summary>
        /// Path values often differ from the constant names, so search by constant rather than by
        /// path text when tracing a route.
        /// </summary>
        public const string ActivationResult = "/activate-result";
        public const string SerialNumber = "/device-sn";
        public const string VerifyKey = "/key-verify";
        public const string DeviceInfo = "/device-info";
        public const string Rotate = "/rotate";

        /// <summary>
        /// EraseContent is served at "/reset-content", next to the separate "/reset-device" route.
        /// </summary>
        public const string EraseContent = "/reset-content";
        public const string ResetDevice = "/reset-device";
        public const string GetChildDevices = "/get-child-devices";

        // Diagnostic screen
        public const string GetDiagnosticScreenStatus = "/get-diagnostic-screen-status";
        public const string SetDiagnosticScreenStatus = "/set-diagnostic-screen-status";
        public const string SetDiagnosticScreenStatusForAll = "/screen-all";

        // Classic screen
        public const string BoxSettings = "/box-settings";
        public const string SetDeviceMode = "/set-device-mode";
        /// <summary>
        /// The getter and setter for device mode use unrelated paths, "/device-mode" and
        /// "/set-device-mode", not a shared path with different methods.
        /// </summary>
        public const string GetDeviceMode = "/device-mode";
        public const string GetActivationState = "/activation-state";
        public const string Brightness = "/brightness";
        /// <summary>
        /// The bootloader write route is the plain "/update", and its cancel and status-reset
        /// routes are siblings below.
        /// </summary>
        public const string WriteBootloader = "/update";
        public const string ResetBootloaderStatus = "/reset-update-status";
        public const string CancelBootloaderUpdate = "/update-cancel";

        // WiFi controller
        public const string GetNetworks = "/ssid-list";
        public const string AddNetwork = "/add-network";
        public const string EditNetwork = "/network-edit";
        public const string DeleteNetwork = "/network-delete";
        public const string SyncBoxNetworks = "/sync-networks";
        /// <summary>
        /// IsWallSynced is served at "/get-wall-state".
        /// </summary>
        public const string IsWallSynced = "/get-wall-state";
        public const string Vlan = "/vlan";
        public const string WifiIpSettings = "/wifi-ip";
        public const string ProxySettings = "/wifi-proxy";

        // Player controller
        public const string Volume = "/volume";
        public const string Power = "/power";
        public const string LocalNtp = "/local-ntp";
        public const string StartWallActivation = "/activate-all";

        // Player modules
        public const string GetPlaylists = "/list-playlist";
        public const string SendPlayerCommand = "/player-command";
        public const string PlayPlaylist = "/play-playlist";
        
        //Activation module
        public const string Activate = "/activate";
        
        //Update module
        public const string GetServiceDeviceStatus = "/get-service-device";
        public const string InstallFirmware = "/install-firmware";
        public const string ResetServiceDeviceStatus = "/reset-firmware-status";
        
        
        /// <summary>
        /// Engine speed and power use "/set-rpm" and "/toggle-rotor-power".
        /// </summary>
        public const string SetEngineSpeed = "/set-rpm";
        public const string SetEnginePower = "/toggle-rotor-power";
        public const string ColorSettings = "/rgb";
        public const string ColorSettingsEnabled = "/rgb-mode";
        public const string EngineAccess = "/motor-access";
        public const string EmergencyStopMode = "/emergency";
        /// <summary>
        /// The start-encrypted-session handler matches this path only together with POST.
        /// </summary>
        public const string StartEncryptedSession = "/start-encrypted-session";

        // Box power mode
        public const string PowerMode = "/power-mode";
        
        // Device schedule
        public const string Schedule = "/schedule";

        /// <summary>
        /// Nothing checks that paths are unique; two constants with the same value would give
        /// identical route keys for the same method.
        /// </summary>
        public const string HiddenNetworksAvailable = "/network-ishidden-access";

        // Device time
        public const string Time = "/time";
        /// <summary>
        /// TimeZone is served at "/time-utc", and SyncTime at "/time-sync".
        /// </summary>
        public const string TimeZone = "/time-utc";
        public const string SyncTime = "/time-sync";
    }
}
