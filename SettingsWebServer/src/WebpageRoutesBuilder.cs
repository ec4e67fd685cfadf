/*
 * Builds the table that maps each HTTP method and path of the settings web page to a handler on
 * one of three controllers, plus a flag saying whether the request needs authentication.
 * BuildRoutes fills one dictionary through local helper functions that all capture it: AddRoute
 * computes the key with RouteParser.GetRouteKey and stores a RouteInfo, while AddGetRoute and
 * AddPostRoute fix the method and turn authentication on. The five entries added by calling
 * AddRoute directly are the only ones marked as open without authentication. The caller receives
 * the finished dictionary, and this code adds nothing to it later.
 */
using System.Collections.Generic;
using PelriVel.Webpage;
using PelriVel.WebServer;

namespace SettingsWebServer
{
    public static class WebpageRoutesBuilder
    {
        /// <summary>
        /// Each handler is bound to its controller instance when the route is added, so all three
        /// controllers must be non-null; a null one makes the method-group conversion throw
        /// NullReferenceException before any route is returned.
        /// </summary>
        public static Dictionary<string, RouteInfo> BuildRoutes(
            IWebpageController controller,
            IWebpageMasterboxController masterboxController,
            IScheduleWebpageController scheduleWebpageController
        )
        {
            var routes = new Dictionary<string, RouteInfo>();
            // The log-in route is stored with a null handler, so code reading this RouteInfo gets
            // no delegate to call and must treat the entry specially.
            AddRoute("POST", "/log-in", null, false);
            // These activation and device-identity routes pass false for requireAuth, so they stay
            // reachable before a session is authorized.
            AddRoute("POST", "/activate-result", controller.HandleActivateResultRequest, false);
            AddRoute("POST", "/device-sn", controller.GetSerialNumber, false);
            AddRoute("POST", "/key-verify", controller.VerifyKeys, false);
            AddRoute("POST", "/activation-state", controller.GetActivationState, false);

            // From here on every route goes through AddGetRoute or AddPostRoute and therefore
            // requires authentication.
            AddPostRoute("/device-info", controller.GetDeviceInfo);

            //Common Settings Controller
            AddPostRoute("/rotate", controller.RotateDevice);
            AddPostRoute("/reset-content", controller.EraseContent);
            AddPostRoute("/reset-device", controller.ResetDevice);

            //Masterbox Common Page
            AddPostRoute("/get-child-devices", masterboxController.GetChildDevices);

            //Diagnostic Screen Settings Controller
            AddPostRoute("/get-diagnostic-screen-status", controller.GetDiagnosticScreenStatus);
            AddPostRoute("/set-diagnostic-screen-status", controller.SetDiagnosticScreenStatus);
            AddPostRoute("/screen-all", masterboxController.SetDiagnosticScreenStatusForAll);
            AddPostRoute("/box-settings", masterboxController.GetBoxSettings);
            AddPostRoute("/set-device-mode", controller.SetDeviceMode);
            AddPostRoute("/device-mode", controller.GetDeviceMode);

            //Brightness Settings Controller
            AddGetRoute("/brightness", controller.GetBrightness);
            // The same path is registered for both GET and POST, which only works because the key
            // from GetRouteKey includes the method; two equal keys would make Dictionary.Add
            // throw.
            AddPostRoute("/brightness", controller.SetBrightness);

            //Color Settings Controller
            AddGetRoute("/rgb", controller.GetColorSettings);
            AddPostRoute("/rgb", controller.SetColorSettings);
            AddPostRoute("/rgb-mode", controller.SetColorSettingsEnabled);

            //Motor Settings Controller
            AddGetRoute("/motor-access", controller.GetEngineAccess);
            // The update routes go to the masterbox controller's bootloader methods rather than to
            // the per-device controller.
            AddPostRoute("/update", masterboxController.WriteBootloader);
            AddPostRoute("/reset-update-status", masterboxController.ResetBootloaderStatus);
            AddPostRoute("/update-cancel", masterboxController.CancelBootloaderUpdate);

            //Network Settings Controller
            AddPostRoute("/ssid-list", controller.GetNetworks);
            AddPostRoute("/add-network", controller.AddNetwork);
            AddPostRoute("/network-edit", controller.EditNetwork);
            AddPostRoute("/network-delete", controller.DeleteNetwork);
            AddPostRoute("/vlan", controller.SetVlanSettings);
            AddGetRoute("/vlan", controller.GetVlanSettings);
            AddPostRoute("/sync-networks", masterboxController.SyncBoxNetworks);
            AddPostRoute("/get-wall-state", masterboxController.IsWallSynced);
            AddGetRoute("/network-ishidden-access", controller.GetHiddenNetworkAvailability);

            AddGetRoute("/wifi-ip", controller.GetIpSettings);
            AddPostRoute("/wifi-ip", controller.SetIpSettings);

            AddGetRoute("/wifi-proxy", controller.GetProxySettings);
            AddPostRoute("/wifi-proxy", controller.SetProxySettings);

            AddPostRoute("/volume", controller.SetVolume);
            AddPostRoute("/power", masterboxController.SetWallPower);
            AddPostRoute("/local-ntp", controller.SetLocalNtpClientEnabled);

            AddPostRoute("/activate-all", masterboxController.StartWallActivation);

            AddPostRoute("/list-playlist", controller.GetPlaylists);
            AddPostRoute("/player-command", controller.SendPlayerCommand);
            AddPostRoute("/play-playlist", controller.PlayPlaylist);

            AddPostRoute("/activate", controller.HandleActivateRequest);

            AddPostRoute("/get-service-device", masterboxController.GetServiceDeviceStatus);
            AddPostRoute("/install-firmware", masterboxController.InstallFirmware);
            AddPostRoute("/reset-firmware-status", masterboxController.ResetServiceDeviceStatus);

            AddPostRoute("/set-rpm", controller.SetEngineSpeed);
            AddPostRoute("/toggle-rotor-power", controller.SetEnginePower);
            AddGetRoute("/emergency", controller.GetEmergencyStopMode);
            AddPostRoute("/emergency", controller.SetEmergencyStopMode);


            // The schedule controller serves power mode, schedule and time routes, with reads on
            // GET and changes on POST.
            AddGetRoute("/power-mode", scheduleWebpageController.GetPowerMode);
            AddPostRoute("/power-mode", scheduleWebpageController.SetPowerMode);
            AddPostRoute("/schedule", scheduleWebpageController.SetSchedule);
            AddGetRoute("/time", scheduleWebpageController.GetCurrentTime);
            AddPostRoute("/time-utc", scheduleWebpageController.SetTimeZone);
            AddGetRoute("/time-sync", scheduleWebpageController.SyncTime);

            return routes;

            // Registering a method and route pair that is already present throws ArgumentException
            // from Dictionary.Add, so BuildRoutes fails as a whole instead of silently replacing
            // the earlier handler.
            void AddRoute(string method, string route, System.Func<WebRequest, System.Threading.Tasks.Task<WebResponse>> handler, bool requireAuth)
            {
                string endpoint = RouteParser.GetRouteKey(method, route);
                var info = new RouteInfo(handler, requireAuth);
                routes.Add(endpoint, info);
            }

            void AddGetRoute(string route, System.Func<WebRequest, System.Threading.Tasks.Task<WebResponse>> handler)
                => AddRoute("GET", route, handler, true);

            void AddPostRoute(string route, System.Func<WebRequest, System.Threading.Tasks.Task<WebResponse>> handler)
                => AddRoute("POST", route, handler, true);
        }
    }
}
