using System;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Services;
using PelriVel.SingleApp;
using PelriVel.WebServer;

namespace SingleAppService
{
	/// <inheritdoc cref="IAppService" />
	/// <summary>
	///     Implements <see cref="T:SingleAppService.IAppService" />.
	/// </summary>
	public sealed class AppService : Service, IAppService
	{
		private readonly IWebServer _webServer;
		private readonly IDataUploadServer _mediaUploadServer;
		private readonly IDataUploadServer _updateUploadServer;

		/// <summary>
		///     Initializes a new instance of <see cref="T:SingleAppService.AppService" />.
		/// </summary>
		/// <param name="webServer">Instance of a web server which used as transport layer for server-client communication.</param>
		/// <param name="mediaUploadServer">Instance of a server which handles media files upload.</param>
		/// <param name="updateUploadServer">Instance of a server which handles update files upload.</param>
		public AppService(IWebServer webServer, IDataUploadServer mediaUploadServer, IDataUploadServer updateUploadServer)
			: base(nameof(AppService), TimeSpan.MaxValue)
		{
			_webServer = webServer;
			_mediaUploadServer = mediaUploadServer;
			_updateUploadServer = updateUploadServer;
		}

		protected override async Task OnInitialize()
		{
			// Servers are initialized one after another, so a failure in one stops the rest from
			// initializing.
			await _webServer.Initialize().ConfigureAwait(false);
			await _mediaUploadServer.Initialize().ConfigureAwait(false);
			await _updateUploadServer.Initialize().ConfigureAwait(false);
		}

		protected override async Task OnStart()
		{
			Logger.Info("Starting app service at: " + _webServer.EndPoint);
			// The three servers start concurrently; WhenAll completes only when all have started
			// and surfaces any start failure.
			var startTasks = new[]
			{
				_webServer.Start(),
				_mediaUploadServer.Start(),
				_updateUploadServer.Start(),
			};

			await Task.WhenAll(startTasks).ConfigureAwait(false);
		}

		protected override void OnStop()
		{
			Logger.Info("Stop app service");
			// Stop is synchronous and follows the same order as initialization.
			_webServer.Stop();
			_mediaUploadServer.Stop();
			_updateUploadServer.Stop();
		}

		/// <summary>
		///     Disposes the service.
		/// </summary>
		public void Dispose()
		{
			_webServer.Dispose();
			_mediaUploadServer.Dispose();
			_updateUploadServer.Dispose();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The servers run on their own once started, so the periodic work method has nothing to
		/// do.
		/// </summary>
		protected override Task RunMethod() => Task.CompletedTask;
	}
}
