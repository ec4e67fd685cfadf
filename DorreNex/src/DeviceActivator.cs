/*
 * Activates the device on the platform by email and turns the outcome into an ActivationResponse.
 * ActivateDevice validates the email and shows a waiting screen. On A1Cm4 devices it also switches
 * Wi-Fi to hotspot mode. ActivateDeviceInner then waits for the platform connection and sends up
 * to three activation requests. On success the email, app token and pin code are refreshed and the
 * local config is saved; on failure the HTTP status and connection state choose the error. However
 * the attempt ends, the starting Wi-Fi mode is restored, a result screen is shown, and an
 * activation info update is started in the background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using PelriVel;
using PelriVel.Platform;
using PelriVel.Webpage;
using PelriVel.Wifi;

namespace DorreNex
{
	public sealed partial class DeviceActivator : IDeviceActivator
	{
		public IWifiManager WifiManager { get; }
		public ICoreService CoreService { get; }
		public IMediaPlayer MediaPlayer { get; }
		public IPinCodeHandler PinCodeHandler { get; }
		public IMessageManager MessageManager { get; }
		public IPlatformService PlatformService { get; }
		public IDeviceInfoProvider DeviceInfoProvider { get; }
		public IPlatformInfoUpdater PlatformInfoUpdater { get; }
		public ILocalConfigProvider LocalConfigProvider { get; }
		public IDeviceTypeProvider DeviceTypeProvider { get; }
		public IConnectionStateService ConnectionStateService { get; }
		public TimeSpan ActivationAttemptInterval { get; }

		public DeviceActivator(
			IWifiManager wifiManager,
			IPlatformService platformService,
			ICoreService coreService,
			IDeviceInfoProvider deviceInfoProvider,
			IMessageManager messageManager,
			IMediaPlayer mediaPlayer,
			IPinCodeHandler pinCodeHandler,
			IPlatformInfoUpdater platformInfoUpdater,
			IConnectionStateService connectionStateService,
			ILocalConfigProvider localConfigProvider,
			IDeviceTypeProvider deviceTypeProvider,
			TimeSpan activationAttemptInterval)
		{
			WifiManager = wifiManager;
			CoreService = coreService;
			MediaPlayer = mediaPlayer;
			PinCodeHandler = pinCodeHandler;
			MessageManager = messageManager;
			PlatformService = platformService;
			DeviceInfoProvider = deviceInfoProvider;
			PlatformInfoUpdater = platformInfoUpdater;
			ConnectionStateService = connectionStateService;
			LocalConfigProvider = localConfigProvider;
			DeviceTypeProvider = deviceTypeProvider;
			ActivationAttemptInterval = activationAttemptInterval;
		}

		/// <summary>
		/// Set while ActivateDevice runs and cleared in its innermost finally, so a failed Wi-Fi
		/// restore or result screen still releases it.
		/// </summary>
		private bool _isActivationRunning;

		public async Task<ActivationResponse> ActivateDevice(string email, TimeSpan platformConnectTimeout)
		{
			if (_isActivationRunning)
			{
				Logger.Info("Skip activation as it's already running");
				return new ActivationResponse(ActivationResult.InternalError, "Activation is already running");
			}
			_isActivationRunning = true;

			// Captured before any change so the finally block can put the device back into this
			// mode.
			var startWifiMode = WifiManager.Mode;
			var activationResult = ActivationResult.Ok;
			// Stays null on an invalid email, so that path shows no result screen, although Wi-Fi
			// is still restored.
			Action showResultOnDevice = null;
			try
			{
				// EmailAddressAttribute treats null as valid, so a null email passes this check
				// and reaches the platform request.
				var validator = new EmailAddressAttribute();
				if (!validator.IsValid(email))
				{
					return new ActivationResponse(ActivationResult.InvalidEmail, "Incorrect email address");
				}

				MediaPlayer.PlayServiceMedia(CoreServiceMediaType.WaitingScreen, WaitMediaKind.Activation);

				await SetWifiMode(WifiMode.Hotspot).ConfigureAwait(false);
				var result = await ActivateDeviceInner(email, platformConnectTimeout).ConfigureAwait(false);

				activationResult = result.Result;
				showResultOnDevice = GetResultAction(activationResult);

				return result;
			}
			catch (Exception e)
			{
				Logger.Info(e, "Activation error");
				// Any exception, including one from UpdateDeviceInformation or an unknown
				// connection state, ends here as InternalError with the exception message.
				showResultOnDevice = ShowServiceMedia(CoreServiceMediaType.UnknownError, ErrorMediaKind.Activation);
				activationResult = ActivationResult.InternalError;
				return new ActivationResponse(ActivationResult.InternalError, e.Message);
			}
			finally
			{
				try
				{
					// Wi-Fi is restored before the result screen is shown, and the screen is shown
					// only if the restore did not throw.
					await OnActivationFinish(startWifiMode).ConfigureAwait(false);
					showResultOnDevice?.Invoke();

					// no need to wait
					Task.Run(DeviceInfoProvider.UpdateActivationInfo);
				}
				finally
				{
					_isActivationRunning = false;
				}
			}
		}

		/// <summary>
		/// Only A1Cm4 devices change Wi-Fi mode; on every other device type this returns an already
		/// completed task.
		/// </summary>
		private Task SetWifiMode(WifiMode mode)
		{
			if (DeviceTypeProvider.DeviceType == DeviceType.A1Cm4)
			{
				return WifiManager.SetMode(mode);
			}
			else
			{
				return Task.CompletedTask;
			}
		}

		private Task OnActivationFinish(WifiMode startWifiMode)
		{
			if (DeviceTypeProvider.DeviceType == DeviceType.A1Cm4)
			{
				return WifiManager.SetMode(startWifiMode);
			}
			else
			{
				return Task.CompletedTask;
			}
		}

		/// <summary>
		/// Returns a deferred action so the screen is shown after Wi-Fi restoration rather than at
		/// once.
		/// </summary>
		private Action ShowServiceMedia(CoreServiceMediaType serviceMediaType, IMediaKind mediaKind = null)
		{
			return () => MediaPlayer.PlayServiceMedia(serviceMediaType, mediaKind);
		}

		/// <summary>
		/// Success is shown and told to the core; a device limit and every other failure show their
		/// activation error screens.
		/// </summary>
		private Action GetResultAction(ActivationResult activationResult)
		{
			switch (activationResult)
			{
				case ActivationResult.Ok:
					return () =>
					{
						CoreService.NotifySuccessActivation();
						MediaPlayer.PlayServiceMedia(CoreServiceMediaType.Success, SuccessMediaKind.Activation);
					};
				case ActivationResult.DeviceLimitExceeded:
					return ShowServiceMedia(CoreServiceMediaType.UnknownError, ErrorMediaKind.ActivationLimit);
				default:
					return ShowServiceMedia(CoreServiceMediaType.UnknownError, ErrorMediaKind.Activation);
			}
		}

		/// <summary>
		/// The connection wait does not stop the request: the platform is called whatever the state
		/// is. The state only picks the error. For example, no response with state Ok gives
		/// PlatformUnavailable, while no response with NoInternet gives InternetNotAvailable.
		/// </summary>
		private async Task<ActivationResponse> ActivateDeviceInner(string email, TimeSpan platformConnectTimeout)
		{
			Logger.Info("Start device activation");
			MediaPlayer.PlayServiceMedia(CoreServiceMediaType.WaitingScreen, WaitMediaKind.Activation);

			Logger.Info("Wait for platform connection");
			var connectionState = await ConnectionStateService.WaitForPlatformConnection(platformConnectTimeout).ConfigureAwait(false);
			Logger.Info($"Connect to platform result: {connectionState}");

			var result = await PlatformActivate(email).ConfigureAwait(false);
			if (result == null)
			{
				Logger.Info("Platform activation error: no response");
				return connectionState == NetworkConnectionState.Ok
					? GetResponse(ActivationResult.PlatformUnavailable)
					: GetConnectionErrorResponse(connectionState);
			}
			if (result.IsOk)
			{
				Logger.Info("Platform activation result is OK");
				// Only the OK path updates stored device information; if that update throws,
				// ActivateDevice reports InternalError even though the platform accepted the
				// activation.
				await UpdateDeviceInformation(email, result.Value).ConfigureAwait(false);
				return new ActivationResponse(ActivationResult.Ok, "");
			}

			Logger.Info($"Platform activation error: {result.Status}, message: {result.Value?.ErrorMessage ?? ""}");
			switch (connectionState)
			{
				case NetworkConnectionState.Ok:
					return GetRequestErrorResponse(result);
				default:
					return GetConnectionErrorResponse(connectionState);
			}
		}

		/// <summary>
		/// Settings are refreshed first. If the email is unchanged, the returned token is stored.
		/// If it differs, the token is fetched through PlatformInfoUpdater. The config is saved
		/// once, after the pin code update.
		/// </summary>
		private async Task UpdateDeviceInformation(string newEmail, PlatformActivationResult result)
		{
			await PlatformInfoUpdater.UpdateSettingsInfo(false).ConfigureAwait(false);
			// Compared before the email is overwritten on the next line.
			var isSameEmailActivation = LocalConfigProvider.Config.Email == newEmail;

			LocalConfigProvider.Config.Email = newEmail;
			if (isSameEmailActivation)
			{
				LocalConfigProvider.Config.AppToken = result.AppToken;
			}
			else
			{
				await PlatformInfoUpdater.UpdateAppToken(false).ConfigureAwait(false);
			}
			await PlatformInfoUpdater.UpdatePinCode(false).ConfigureAwait(false);
			LocalConfigProvider.Save();
		}

		private ActivationResponse GetResponse(ActivationResult activationResult)
		{
			// The message text comes from MessageManager, keyed by the "ActivationResult" group
			// and the result value.
			return new ActivationResponse(activationResult, MessageManager.GetMessage("ActivationResult", activationResult));
		}

		/// <summary>
		/// Callers pass only states other than Ok. NoNetwork becomes NetworkNotConnected if a
		/// configured SSID is among the visible networks, and NetworkNotFound otherwise. Any other
		/// unlisted state throws, which ActivateDevice reports as InternalError.
		/// </summary>
		private ActivationResponse GetConnectionErrorResponse(NetworkConnectionState connectionState)
		{
			switch (connectionState)
			{
				case NetworkConnectionState.NoNetwork:
					return GetKnownAvailableNetworks().Any()
						? GetResponse(ActivationResult.NetworkNotConnected)
						: GetResponse(ActivationResult.NetworkNotFound);

				case NetworkConnectionState.NoPlatform:
					return GetResponse(ActivationResult.PlatformNotConnected);

				case NetworkConnectionState.NoInternet:
					return GetResponse(ActivationResult.InternetNotAvailable);
			}
			throw new Exception($"Unknown {nameof(NetworkConnectionState)} value: {connectionState}");
		}

		/// <summary>
		/// Matches configured networks to visible ones by exact SSID; with no Wi-Fi config, the
		/// result is empty and NoNetwork maps to NetworkNotFound.
		/// </summary>
		private IEnumerable<INetworkConfig> GetKnownAvailableNetworks()
		{
			var availableNetworks = WifiManager.GetAvailableNetworkNames();
			if (WifiManager.Config == null)
			{
				return Array.Empty<INetworkConfig>();
			}
			return WifiManager.Config.NetworkConfigs.Where(c => availableNetworks.Any(n => n == c.Ssid));
		}

		/// <summary>
		/// A 400 with "Devices number limit exceeded" in the text gives DeviceLimitExceeded, and
		/// any other 400 gives InvalidEmail; both carry the platform's own message. A 500 gives
		/// InternalServerError. Status 0 gives PlatformUnavailable with the stored message. Any
		/// other status gives PlatformUnavailable with text such as "Status: NotFound".
		/// </summary>
		private ActivationResponse GetRequestErrorResponse(HttpResponse<PlatformActivationResult> result)
		{
			if (result.Status == System.Net.HttpStatusCode.BadRequest)
			{
				var response = result.Value.ErrorMessage.Contains("Devices number limit exceeded")
					? GetResponse(ActivationResult.DeviceLimitExceeded)
					: GetResponse(ActivationResult.InvalidEmail);
				response.ErrorMessage = result.Value.ErrorMessage;
				return response;
			}
			if (result.Status == HttpStatusCode.InternalServerError)
			{
				return GetResponse(ActivationResult.InternalServerError);
			}
			if (result.Status == 0)
			{
				return GetResponse(ActivationResult.PlatformUnavailable);
			}
			return new ActivationResponse(ActivationResult.PlatformUnavailable, $"Status: {result.Status}");
		}

		/// <summary>
		/// Makes up to three attempts. An OK response or any nonzero status returns at once. Status
		/// 0 or an exception waits ActivationAttemptInterval and tries again, including after the
		/// third attempt. The last response is kept: three throws give null, but status 0 followed
		/// by two throws returns that first status-0 response.
		/// </summary>
		private async Task<HttpResponse<PlatformActivationResult>> PlatformActivate(string email)
		{
			HttpResponse<PlatformActivationResult> result = null;
			for (var i = 0; i < 3; ++i)
			{
				try
				{
					result = await PlatformService.ActivateDevice(email).ConfigureAwait(false);
					// A null response throws here and is retried like any other exception.
					if (result.IsOk || result.Status != 0)
					{
						return result;
					}
					Logger.Debug($"Activate request error: {result.Status}, try one more time after pause");
				}
				catch (Exception e)
				{
					Logger.Debug($"Activate request error: {e.Message}, try one more time after pause");
				}
				await Task.Delay(ActivationAttemptInterval).ConfigureAwait(false);
			}
			return result;
		}

		/// <summary>
		/// Clears the email, token and webpage code and saves them before clearing pin codes and
		/// resetting the core.
		/// </summary>
		public void ResetActivation()
		{
			LocalConfigProvider.Config.Email = "";
			LocalConfigProvider.Config.AppToken = "";
			LocalConfigProvider.Config.WebpageCode = "";
			LocalConfigProvider.Save();
			PinCodeHandler.ClearPinCodes();
			CoreService.ResetActivation();
		}
	}
}
