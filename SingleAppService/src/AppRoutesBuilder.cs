/*
 * Builds the lookup table that maps each HTTP method and route name to a handler on the controller
 * proxy, plus a flag saying whether the request must be authenticated. BuildRoutes registers every
 * entry through four small per-verb local helpers, which all funnel into AddRoute. AddRoute
 * derives the key with RouteParser.GetRouteKey and adds a RouteInfo to the dictionary it shares by
 * closure. The handlers stay bound to the controller instance passed in.
 */
using PelriVel.SingleApp;
using PelriVel.WebServer;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SingleAppService
{
	public static class AppRoutesBuilder
	{
		/// <summary>
		/// Returns a new dictionary on each call, so callers get separate tables. Every handler
		/// delegate targets the given controller, which therefore has to stay usable for as long as
		/// the routes are served.
		/// </summary>
		public static Dictionary<string, RouteInfo> BuildRoutes(IAppServiceControllerProxy controller)
		{
			// Only three entries opt out of authentication: DevicePublicInfo, Activate and
			// ActivationResult. Every other route passes authRequired: true.
			var routes = new Dictionary<string, RouteInfo>();

			// Device info
			AddGet("DevicePublicInfo", controller.GetDevicePublicInfo, false);
			AddGet("DeviceInfo", controller.GetDeviceInfo, authRequired: true);

			// Media routes
			AddGet("MediaList", controller.GetMedia, authRequired: true);
			AddPost("Media", controller.UploadMedia, authRequired: true);
			AddDelete("Media", controller.DeleteMedia, authRequired: true);

			// Media image routes
			AddGet("MediaImage", controller.GetMediaImages, authRequired: true);
			AddPost("MediaImage", controller.AddMediaImage, authRequired: true);
			AddPut("MediaAdditionalInfo", controller.UpdateMediaAdditionalInfo, authRequired: true);

			// Playlist routes.
			AddGet("Playlists", controller.GetPlaylists, authRequired: true);
			AddDelete("Playlists", controller.DeletePlaylists, authRequired: true);
			AddPost("Playlist", controller.UploadPlaylist, authRequired: true);

			// Play media and playlists.
			AddPost("PlayMedia", controller.PlayMedia, authRequired: true);
			AddPost("PlayPlaylist", controller.PlayPlaylist, authRequired: true);

			AddPost("ApplyPlayerCmd", controller.ApplyPlayerCommand, authRequired: true);
			AddGet("PlayingEntity", controller.GetPlayingEntity, authRequired: true);
			AddGet("PlayerMode", controller.GetPlayerMode, authRequired: true);

			// Playback state routes.
			AddGet("FastPlaybackStatus", controller.GetFastPlaybackStatus, authRequired: true);
			AddPost("FastPlaybackMode", controller.SetFastPlaybackMode, authRequired: true);

			AddGet("PlaybackRepeatStatus", controller.GetPlaybackRepeatStatus, authRequired: true);
			AddPost("PlaybackRepeat", controller.TogglePlaybackRepeat, authRequired: true);

			AddGet("DiagnosticScreenStatus", controller.GetDiagnosticScreenStatus, authRequired: true);
			AddPost("DiagnosticScreenActive", controller.SetDiagnosticScreenActive, authRequired: true);

			// Other playback STUFF
			AddPost("RestorePlaylist", controller.RestorePreviousPlaylist, authRequired: true);
			AddPost("SeekPlayback", controller.SeekPlayback, authRequired: true);

			// The same route name is registered here for two verbs, as it is for several other
			// names such as Media, Playlists and Network. This works only if GetRouteKey gives
			// different keys for different methods; otherwise Add would throw.
			AddGet("Volume", controller.GetVolume, authRequired: true);
			AddPost("Volume", controller.SetVolume, authRequired: true);

			AddGet("PlaybackTime", controller.GetPlaybackTime, authRequired: true);

			// Wifi Routes
			AddPost("Network", controller.AddNetwork, authRequired: true);
			AddDelete("Network", controller.RemoveNetwork, authRequired: true);

			AddGet("KnownNetworks", controller.GetKnownNetworks, authRequired: true);

			AddPost("WifiMode", controller.SetWifiMode, authRequired: true);

			// Wall control
			AddGet("WallConfiguration", controller.GetWallConfiguration, authRequired: true);
			AddPost("WallConfiguration", controller.SetWallConfiguration, authRequired: true);
			AddGet("WallStatus", controller.GetWallStatus, authRequired: true);

			AddPost("DevicePower", controller.SetDevicePower, authRequired: true);
			AddPost("EnginePower", controller.SetEnginePower, authRequired: true);
			AddPost("ActivateWall", controller.ActivateWall, authRequired: true);

			// Logs and analytic stuff
			AddGet("LogArchiveIdentifiers", controller.GetLogArchiveIdentifiers, authRequired: true);
			AddGet("AnalyticArchiveIdentifiers", controller.GetAnalyticArchiveIdentifiers, authRequired: true);

			AddGet("LogArchive", controller.GetLogArchive, authRequired: true);
			AddGet("AnalyticArchive", controller.GetAnalyticArchive, authRequired: true);

			AddDelete("LogArchives", controller.DeleteLogArchives, authRequired: true);
			AddDelete("AnalyticArchives", controller.DeleteAnalyticArchives, authRequired: true);

			// Activation and deactivation
			AddPost("Activate", controller.ActivateDevice, authRequired: false);
			AddGet("ActivationResult", controller.GetLastActivationResult, authRequired: false);

			AddPost("RotateScreen", controller.RotateScreen, authRequired: true);

			AddGet("PinCode", controller.GetPinCode, authRequired: true);

			AddDelete("UserContent", controller.EraseUserContent, authRequired: true);

			AddPost("Mode", controller.SetMode, authRequired: true);

			AddPost("SoftwareUpdateStatus", controller.GetSoftwareUpdateStatus, authRequired: true);

			AddPost("License", controller.SetLicense, authRequired: true);

			// Video and image settings
			AddPost("Brightness", controller.SetBrightness, authRequired: true);
			AddPost("ColorSettings", controller.SetColorSettings, authRequired: true);

			AddGet("CustomCmsSettings", controller.GetCustomCmsSettings, authRequired: true);
			AddPost("CustomCmsSettings", controller.SetCustomCmsSettings, authRequired: true);
			AddPost("EngineSpeed", controller.SetEngineSpeed, authRequired: true);

			// Other routes
			AddGet("WebmanagerAuthToken", controller.GenerateWebmanagerAuthToken, authRequired: true);
			AddGet("onlinelogs", controller.GetOnlineLogs, authRequired: true);
			// The local functions below are declared after the return but are in scope for the
			// whole method body. They capture routes, so each Add call above writes into this same
			// dictionary.
			return routes;

			void AddRoute(string method, string route, Func<WebRequest, Task<WebResponse>> handler, bool authRequired)
			{
				// Keys come only from RouteParser.GetRouteKey, for example from the pair "GET" and
				// "Volume", so a lookup has to derive its key the same way to find an entry.
				var key = RouteParser.GetRouteKey(method, route);
				var info = new RouteInfo(handler, authRequired);
				// Dictionary.Add throws ArgumentException on a duplicate key. Registering the same
				// verb and route twice therefore makes BuildRoutes fail instead of silently
				// replacing the first handler.
				routes.Add(key, info);
			}

			// AddGet, AddPut, AddPost and AddDelete differ only in the fixed upper-case verb
			// string they hand to AddRoute. AddPut is used once, for MediaAdditionalInfo.
			void AddGet(string route, Func<WebRequest, Task<WebResponse>> handler, bool authRequired) =>
				AddRoute("GET", route, handler, authRequired);

			void AddPut(string route, Func<WebRequest, Task<WebResponse>> handler, bool authRequired) =>
				AddRoute("PUT", route, handler, authRequired);

			void AddPost(string route, Func<WebRequest, Task<WebResponse>> handler, bool authRequired) => 
				AddRoute("POST", route, handler, authRequired);

			void AddDelete(string route, Func<WebRequest, Task<WebResponse>> handler, bool authRequired) => 
				AddRoute("DELETE", route, handler, authRequired);
		}
	}
}
