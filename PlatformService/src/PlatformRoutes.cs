/*
 * Relative API paths for the device's server calls, held as constants, with two builders for paths
 * that embed a package id or chunk index.
 */
namespace PlatformService
{
	public static class PlatformRoutes
	{
		public const string Playlist = "/api/device/0/playlist";

		public const string Settings = "/api/v2/devices/me/settings";

		public const string Activate = "/api/device/0/init";

		public const string Logs = "/api/v1/devices/me/logs";

		public const string Analytics = "/api/v1/devices/me/analytics";

		/// <summary>
		/// This equals Package("fpga"), since both share the available-packages prefix.
		/// </summary>
		public const string Firmware = "/api/v1/available-packages/fpga";

		public const string Updates = "/api/v2/scheduled-updates";

		public const string PowerManagement = "/api/v1/boxes/me/power-management";

		public const string PinCode = "/api/v1/devices/me/settings/pin-code";

		public const string AppToken = "/api/v1/devices/me/settings/app-token";

		public const string PlaylistReady = "/api/device/0/wall-fragment-ready";

		public const string SshTunnelPublicKey = "/api/v1/devices/me/support/public-key";

		/// <summary>
		/// The id is appended as given, with no escaping, so Package("abc") yields
		/// "/api/v1/available-packages/abc".
		/// </summary>
		public static string Package(string id) => "/api/v1/available-packages/" + id;

		/// <summary>
		/// For example, PackageChunk("abc", 3) yields "/api/v1/available-packages/abc/chunks/3".
		/// </summary>
		public static string PackageChunk(string packageId, int chunkIndex) => $"/api/v1/available-packages/{packageId}/chunks/{chunkIndex}";
	}
}
