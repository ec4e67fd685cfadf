using PelriVel;

namespace SingleAppService
{
	/// <summary>
	///     Provides configuration parameters for the app service.
	/// </summary>
	public class AppServiceConfig
	{
		/// <summary>
		///     Gets or sets the address of the server to listen to client connections.
		/// </summary>
		[UriString] public string EndPoint { get; set; }

		/// <summary>
		///     Gets or sets the port of the server to listen to client connections for updates.
		/// </summary>
		[Port] public int UpdateServerPort { get; set; }

		/// <summary>
		///     Gets or sets the port of the server to listen to client connections for media files.
		/// </summary>
		[Port] public int MediaServerPort { get; set; }

		/// <summary>
		/// Shared upload settings such as chunk sizes, certificate and timeout; the two ports above
		/// tell the media and update servers apart.
		/// </summary>
		public DataUploadServerConfig DataUploadSettings { get; set; }
	}
}
