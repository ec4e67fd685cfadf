/*
 * Talks to a separate "core" process over the connection held by ICoreServer, sending each command
 * as newline-terminated JSON encoded as UTF-8. Fire-and-forget commands go through SendMessage.
 * Request methods go through PerformRequest, which gets a response task from the request handler
 * by an int code, sends the JSON and awaits that task. Almost every public request method catches
 * all exceptions and returns a fixed default, so callers cannot tell a refusal from a disconnected
 * core. Connection state comes from server events: OnCoreEvent sets IsCoreConnected and completes
 * the connect source, which initialization and start await before probing the core, and OnStop
 * replaces it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Services;
using Newtonsoft.Json;

namespace CoreService
{
	public sealed class CoreService : Service, ICoreService
	{
		/// <summary>
		/// Completed by the first ClientConnected event after construction or after the last
		/// OnStop, and awaited by WaitForCoreConnection.
		/// </summary>
		private TaskCompletionSource<object> _clientConnectCompletionSource;
		/// <summary>
		/// PerformRequest asks this handler for a task by int code and awaits that task as the
		/// reply to the command it sends.
		/// </summary>
		private readonly IRequestHandler<int, CoreMessage> _requestHandler;
		/// <summary>
		/// Playlist name GetPlayingEntity reports when the core answers with an empty value or the
		/// request fails.
		/// </summary>
		private readonly string _defaultPlaylistCoreName;
		/// <summary>
		/// When true, SendJson writes every outgoing JSON message to the debug log.
		/// </summary>
		private readonly bool _logCoreMessages;

		public ICoreServer Server { get; }
		public event EventHandler<CoreEventArgs> CoreEvent;

		public bool IsCoreConnected { get; private set; }

		public CoreService(ICoreServer server, CoreServiceConfig config) : base(nameof(CoreService), TimeSpan.MaxValue)
		{
			// The handler comes from the server, so Dispose releases both objects, which this
			// service holds from here on.
			_requestHandler = server.RequestHandler;
			_logCoreMessages = config.LogCoreMessages;
			_defaultPlaylistCoreName = config.DefaultPlaylistCoreName;
			Server = server;
			_clientConnectCompletionSource = new TaskCompletionSource<object>();
			// Subscribing here, before WaitForCoreConnection calls Server.Start, means the
			// ClientConnected event that the first start waits on cannot be missed.
			Server.CoreEvent += OnCoreEvent;
		}

		private void OnCoreEvent(object sender, CoreEventArgs e)
		{
			if (e.EventType == CoreEventType.ClientConnected)
			{
				Logger.Info("Core client connected");
				IsCoreConnected = true;
				// SetResult on an already completed source throws, so a second connect before the
				// next OnStop only updates IsCoreConnected.
				if (!_clientConnectCompletionSource.Task.IsCompleted)
				{
					_clientConnectCompletionSource.SetResult(null);
				}
			}
			else if (e.EventType == CoreEventType.ClientDisconnected)
			{
				Logger.Info("Core client disconnect");
				IsCoreConnected = false;
			}
			else
			{
				// Connect and disconnect are handled here and not forwarded; every other event
				// type is raised again with this service as the sender.
				CoreEvent?.Invoke(this, e);
			}
		}

		protected override Task RunMethod()
		{
			// Nothing runs in a loop; all work happens in the event handler and the public command
			// methods.
			return Task.CompletedTask;
		}

		private async Task WaitForCoreConnection()
		{
			Server.Start();
			// Order matters: first wait for the ClientConnected event, then poll with a real request,
			// because PerformRequest throws until IsCoreConnected is true. The loop retries every
			// 500 ms with no upper limit, so initialization and start never complete while the
			// core does not answer.
			await _clientConnectCompletionSource.Task.ConfigureAwait(false);
			// IsCoreResponding sends a GetScreenAngle request and ignores its value; any reply
			// counts as alive.
			while (!await IsCoreResponding().ConfigureAwait(false))
			{
				await Task.Delay(500).ConfigureAwait(false);
			}
		}

		protected override Task OnInitialize()
		{
			// Initialization and start use the same wait, so each blocks until a connected core
			// answers a request.
			return WaitForCoreConnection();
		}

		protected override Task OnStart()
		{
			return WaitForCoreConnection();
		}

		protected override void OnStop()
		{
			Server.Stop();
			// A fresh completion source makes the next OnStart wait for a new ClientConnected instead
			// of passing straight through on the old completed task.
			_clientConnectCompletionSource = new TaskCompletionSource<object>();
		}

		public void NotifySuccessActivation()
		{
			// SendMessage commands do not check IsCoreConnected and wait for no reply; send errors
			// are only logged.
			SendMessage(CoreCmdCode.RegistrationSuccess);
		}

		public void PlayServiceMedia(CoreServiceMediaType serviceMediaType, IMediaKind mediaKind = null)
		{
			// A null media kind sends an empty value.
			string kindCode = mediaKind?.Code.ToString() ?? "";
			// The media type is cast straight to a command code, so its numeric values must match
			// CoreCmdCode members.
			SendMessage((CoreCmdCode)serviceMediaType, kindCode);
		}

		public void StopWifiHostMode()
		{
			SendMessage(CoreCmdCode.DisableWifiHost);
		}

		public void Shutdown()
		{
			SendMessage(CoreCmdCode.Shutdown);
		}

		public void SetScreenPower(bool isScreenOn, string deviceSerialNumber = "")
		{
			// An empty serial number is sent as an empty value.
			CoreCmdCode powerCoreCmd = isScreenOn ? CoreCmdCode.ScreenOn : CoreCmdCode.ScreenOff;
			SendMessage(powerCoreCmd, deviceSerialNumber);
		}

		public async Task<CoreCmdResult> SetDevicePower(bool isPowerOn, IEnumerable<string> deviceSerialNumbers = null)
		{
			try
			{
				CoreCmdCode cmd = isPowerOn ? CoreCmdCode.TurnDeviceOn : CoreCmdCode.TurnDeviceOff;
				// Null serial numbers become an empty value; for example ["A","B"] is sent as
				// "A;B". A disconnected core throws in PerformRequest and ends in
				// CoreCmdResult.Error.
				CoreMessage response = await PerformRequest(cmd, value: JoinSerialNumbers(deviceSerialNumbers))
					.ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Core set wall device power error: {0}", e.Message);
				return CoreCmdResult.Error;
			}
		}

		public async Task<CoreCmdResult> SetEnginePower(bool isEngineOn, IEnumerable<string> deviceSerialNumbers = null)
		{
			try
			{
				CoreCmdCode cmd = isEngineOn ? CoreCmdCode.TurnEngineOn : CoreCmdCode.TurnEngineOff;
				CoreMessage response = await PerformRequest(cmd, value: JoinSerialNumbers(deviceSerialNumbers)).ConfigureAwait(false);
				// Same flow as SetDevicePower, using the engine command codes.
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Core set wall engine power error: {0}", e.Message);
				return CoreCmdResult.Error;
			}
		}

		public void SoftwareLoaded(string softwareVersion)
		{
			// SoftwareLoaded and SetClientId pass CmdType.cmd explicitly, the same type the
			// two-argument overload uses.
			SendMessage(CoreCmdCode.SoftwareLoaded,
				CmdType.cmd,
				softwareVersion);
		}

		public void ResetActivation()
		{
			SendMessage(CoreCmdCode.ResetActivation);
		}

		public void Reboot()
		{
			SendMessage(CoreCmdCode.Reboot);
		}

		public async Task<int> GetScreenAngle(string deviceSerialNumber = "")
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetScreenAngle, value: deviceSerialNumber).ConfigureAwait(false);
				// A reply that is not an integer, or any failure, yields 0, which is also a valid
				// angle.
				return int.Parse(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Core get screen angle error: {0}", e.Message);
				return 0;
			}
		}

		/// <summary>
		/// Check wheter Core service is responding
		/// </summary>
		private async Task<bool> IsCoreResponding()
		{
			try
			{
				// Only reaching a reply matters; a parse of the value is not attempted, so any
				// reply means true.
				await PerformRequest(CoreCmdCode.GetScreenAngle).ConfigureAwait(false);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static string JoinSerialNumbers(IEnumerable<string> deviceSerialNumbers)
		{
			// Null gives "", an empty list also gives "", and one item gives that item with no
			// separator.
			return deviceSerialNumbers == null ? "" : string.Join(";", deviceSerialNumbers);
		}

		public void RotateScreen(int angle, IEnumerable<string> deviceSerialNumbers = null)
		{
			// Angle 90 with ["X"] builds "90;X"; with null serials it builds "90;" and keeps the
			// trailing separator.
			string message = $"{angle};{JoinSerialNumbers(deviceSerialNumbers)}";
			// Runs the request on the thread pool and returns at once; the caller never sees the
			// reply or an error.
			Task.Run(() => PerformRequest(CoreCmdCode.RotateScreen, value: message));
		}

		public async Task<CoreCmdResult> ToggleDiagnosticScreen(bool isActive, IEnumerable<string> deviceSerialNumbers = null)
		{
			string value = isActive ? "1" : "0";
			// Activating for ["A","B"] sends "1;A;B"; deactivating for all devices sends "0;".
			string message = $"{value};{JoinSerialNumbers(deviceSerialNumbers)}";
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.ToogleDiagnosticScreen, value: message).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Warn("Toggle diagnostic screen error: " + e.Message);
				return CoreCmdResult.Error;
			}
		}

		public void TogglePlaybackRepeat(bool active)
		{
			PlayerCommand cmd = PlayerCommand.Repeat(active);
			// Same fire-and-forget pattern as RotateScreen, using the player command path and its
			// per-command reply code.
			Task.Run(() => SendPlayerCommandInner(cmd));
		}

		public void SetLicense(LicenseType type, DeviceLicense license)
		{
			// An unknown license type throws ArgumentOutOfRangeException here, outside any try,
			// before anything is sent.
			CoreCmdCode cmdCode = GetCmdCodeForLicense(type);
			SendMessage(cmdCode, license.Code.ToString());
		}

		public void SetClientId(string id)
		{
			SendMessage(CoreCmdCode.SetClientId, CmdType.cmd, id);
		}

		public async Task<CoreCmdResult> SetColorSettings(ColorSettings colorSettings)
		{
			try
			{
				// Channels are sent as "R;G;B", for example 255;128;0.
				string value = $"{colorSettings.R};{colorSettings.G};{colorSettings.B}";
				CoreMessage response = await PerformRequest(CoreCmdCode.SetColor, value: value).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Core start wall activation error: " + e.GetMessage());
				return CoreCmdResult.Error;
			}
		}

		public async Task<ColorSettings> GetColorSettings()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetColor).ConfigureAwait(false);
				// The reply must have at least three ';'-separated parts; extra parts are ignored.
				string[] parts = response.Value.Split(';');
				// byte.Parse throws for values outside 0 to 255, and any throw makes the method
				// return null.
				byte r = byte.Parse(parts[0]);
				byte g = byte.Parse(parts[1]);
				byte b = byte.Parse(parts[2]);
				return new ColorSettings(r, g, b);
			}
			catch (Exception e)
			{
				Logger.Debug("Core get color error: {0}", e.Message);
				return null;
			}
		}

		private Task<CoreMessage> PerformRequest(CoreCmdCode cmdCode, CmdType cmdType = CmdType.cmd, string value = "")
		{
			// This overload uses the command code itself as the reply key; only player commands
			// pass a different one.
			return PerformRequest(cmdCode, (int)cmdCode, cmdType, value);
		}

		private async Task<CoreMessage> PerformRequest(CoreCmdCode cmdCode, int responseHandlerCode, CmdType cmdType = CmdType.cmd, string value = "")
		{
			// Every request fails fast with CoreException while no ClientConnected event has been seen
			// since the last ClientDisconnected; callers wrapping this in try/catch turn that into
			// their default result.
			if (!IsCoreConnected)
			{
				throw new CoreException($"Can't perform {CoreUtils.GetCmdText(cmdCode)} request because core is not connected");
			}
			try
			{
				// The response task is obtained before SendJson, so it already exists when the
				// reply comes back.
				Task<CoreMessage> responseTask = _requestHandler.CreateResponseHandler(responseHandlerCode);
				string json = CreateMessageJson(cmdCode, cmdType, value);
				// SendJson catches its own send errors, so a failed send does not throw here and
				// the result depends on responseTask alone.
				SendJson(cmdCode, json);
				CoreMessage result = await responseTask.ConfigureAwait(false);
				return result;
			}
			catch (Exception e)
			{
				// The error is logged with the command and value, then rethrown unchanged so the
				// caller's catch picks its default.
				Logger.Info($"Core perform: {GetCmdInfo(cmdCode, value)} request error: {e.Message}");
				throw;
			}
		}

		private static void LogSend(CoreCmdCode code, string value)
		{
			// Only SendMessage calls this; PerformRequest sends without this log line.
			string message = string.IsNullOrEmpty(value) ? $"Core send: {code}" : $"Core send: {code}, value: {value}";
			Logger.Debug(message);
		}

		private void SendMessage(CoreCmdCode code, string value = "")
		{
			SendMessage(code, CmdType.cmd, value);
		}

		private void SendMessage(CoreCmdCode code, CmdType type, string value = "")
		{
			LogSend(code, value);
			string json = CreateMessageJson(code, type, value);
			SendJson(code, json);
		}

		private void SendJson(CoreCmdCode code, string json)
		{
			if (_logCoreMessages)
			{
				// Braces are doubled so the logger reads the JSON as literal text and not as
				// format placeholders.
				string logMessage = json.Replace("{", "{{").Replace("}", "}}");
				Logger.Debug(">> " + logMessage);
			}
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);
			try
			{
				// Exceptions from the client are logged at info level and swallowed, so neither
				// SendMessage nor PerformRequest learns that the send failed.
				Server.Client.Send(bytes);
			}
			catch (Exception)
			{
				Logger.Info($"Core send {CoreUtils.GetCmdText(code)} error");
			}
		}

		private static string CreateMessageJson(CoreCmdCode code, CmdType type, string value = "")
		{
			// Each message carries its type, command code, the current UTC time and the value
			// string.
			var message = CoreMessage.Create(type, code, Utilities.UtcTime, value);
			// The newline marks the end of each message on the connection.
			string json = JsonConvert.SerializeObject(message) + "\n";
			return json;
		}

		public void Dispose()
		{
			// The server is stopped before it and the request handler are disposed.
			Server.Stop();
			Server.Dispose();
			_requestHandler.Dispose();
			GC.SuppressFinalize(this);
		}

		public async Task<CorePlayingEntity> GetPlayingEntity()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetPlaylist).ConfigureAwait(false);
				// An empty reply is treated as the default playlist with no media name.
				if (string.IsNullOrEmpty(response.Value))
				{
					return new CorePlayingEntity(PlayingEntityType.Playlist, _defaultPlaylistCoreName, "");
				}
				// Expected format is "playlist;media;type"; fewer than three parts throws and
				// falls back to the default entity.
				string[] values = response.Value.Split(';');
				string playlistName = values[0].Trim();
				string mediaName = values[1].Trim();
				// Only a type equal to the Video value gives Video; any other integer gives
				// Playlist, and a non-integer throws.
				PlayingEntityType entityType = int.Parse(values[2]) == (int)PlayingEntityType.Video
					? PlayingEntityType.Video
					: PlayingEntityType.Playlist;
				return new CorePlayingEntity(entityType, playlistName, mediaName);
			}
			catch (Exception e)
			{
				Logger.Debug("Core get current playlist error: {0}", e.Message);
				return new CorePlayingEntity(PlayingEntityType.Playlist, _defaultPlaylistCoreName, "");
			}
		}

		public async Task<ExtendedCorePlayingEntity> GetExtendedPlayingEntity()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetAnalytics).ConfigureAwait(false);
				// The literal "ERROR" reply and an empty reply both give null.
				if (string.IsNullOrEmpty(response.Value) || response.Value == "ERROR")
				{
					return null;
				}
				string[] values = response.Value.Split(';');
				string playlistName = values[0].Trim();
				string mediaName = values[1].Trim();
				PlayingEntityType entityType = int.Parse(values[2]) == (int)PlayingEntityType.Video
					? PlayingEntityType.Video
					: PlayingEntityType.Playlist;
				// Needs five parts: playlist, media, type, position and a numeric timestamp that
				// CoreUtils converts to the start time.
				int playlistPosition = int.Parse(values[3]);
				DateTimeOffset mediaStartPlayTime = CoreUtils.GetTimeFromTimestamp(long.Parse(values[4]));
				return new ExtendedCorePlayingEntity(entityType, playlistName, mediaName, playlistPosition, mediaStartPlayTime);
			}
			catch (Exception e)
			{
				Logger.Debug("Core get analytics error: {0}", e.Message);
				return null;
			}
		}

		public async Task<bool> GetActivation()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetActivation).ConfigureAwait(false);
				// bool.Parse accepts "True" or "false" in any case; any other text throws and
				// gives false.
				bool isActivated = bool.Parse(response.Value);
				return isActivated;
			}
			catch (Exception e)
			{
				Logger.Debug("Core get activation error: {0}", e.Message);
				return false;
			}
		}

		public async Task<int> GetTemperature()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetTemperature).ConfigureAwait(false);
				// 0 is returned on failure, so a real reading of 0 cannot be told apart.
				int temperature = int.Parse(response.Value);
				return temperature;
			}
			catch (Exception e)
			{
				Logger.Debug("Core get temperature error: {0}", e.Message);
				return 0;
			}
		}

		public async Task<float> GetEngineSpeed()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetEngineSpeed).ConfigureAwait(false);
				float speed = float.Parse(response.Value);
				return speed;
			}
			catch (Exception e)
			{
				Logger.Debug("Core get engine speed error: {0}", e.Message);
				return 0;
			}
		}

		public async Task<DeviceLicense> GetLicense(LicenseType type)
		{
			try
			{
				// The license lookup runs inside the try, so an unknown type also ends in
				// ExpiredLicense instead of throwing.
				CoreMessage response = await PerformRequest(GetCmdCodeForLicenseInfo(type)).ConfigureAwait(false);
				// The value is the license end time as a long, handed directly to DeviceLicense.
				long timeEnd = long.Parse(response.Value);
				return new DeviceLicense(timeEnd);
			}
			catch (Exception e)
			{
				Logger.Debug($"Core get {type} license end error: {e.Message}");
				return DeviceLicense.ExpiredLicense;
			}
		}

		public async Task<CoreCmdResult> SetPlaylist(string playlistPath, DateTimeOffset? time = null, int playlistIndex = 0, IEnumerable<string> deviceSerialNumbers = null)
		{
			// The index goes out one-based: index 0 at 13:05:30 UTC for ["A"] sends
			// "path;47130;1;A", and with no time the delay field is empty.
			string message = $"{playlistPath};{GetDelayTimeString(time)};{playlistIndex + 1};{JoinSerialNumbers(deviceSerialNumbers)}";
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.SetAppPlaylist, value: message).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Core set app playlist error: {0}", e.Message);
				return CoreCmdResult.Error;
			}
		}

		public async Task<CoreCmdResult> SendPlayerCommand(PlayerCommand command, DateTimeOffset? time = null, IEnumerable<string> deviceSerialNumbers = null)
		{
			try
			{
				CoreMessage response = await SendPlayerCommandInner(command, time, deviceSerialNumbers).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				// Failures are logged with the command value and reported as CoreCmdResult.Error.
				Logger.Debug("Core send player {0} cmd error: {1}", command.Value, e.Message);
				return CoreCmdResult.Error;
			}
		}

		private Task<CoreMessage> SendPlayerCommandInner(PlayerCommand command, DateTimeOffset? time = null, IEnumerable<string> deviceSerialNumbers = null)
		{
			// Player messages are "value;delay;serials", the same delay format as SetPlaylist.
			string message = $"{command.Value};{GetDelayTimeString(time)};{JoinSerialNumbers(deviceSerialNumbers)}";
			// Player commands are matched to replies by the per-command code from NameCodeMap, not
			// by the SendPlayerCommand code, so different player commands can each wait for their own
			// reply. A command name missing from the map throws KeyNotFoundException here, before
			// anything is sent.
			int responseCommand = PlayerCommand.NameCodeMap[command.Name];
			return PerformRequest(CoreCmdCode.SendPlayerCommand, responseCommand, value: message);
		}

		public static string GetDelayTimeString(DateTimeOffset? time)
		{
			// No time gives an empty delay field, which the callers place between separators.
			if (time == null)
			{
				return "";
			}
			DateTime t = time.Value.UtcDateTime;
			// Seconds since UTC midnight with the date dropped; 13:05:30 UTC gives 13*3600 + 5*60
			// + 30 = 47130.
			int todaySecondsToStart = t.Hour * 3600 + t.Minute * 60 + t.Second;
			return todaySecondsToStart.ToString();
		}

		public async Task<int> GetVolume()
		{
			try
			{
				// Volume is read through the player command path, so its reply is matched by the
				// GetVolume code from NameCodeMap.
				CoreMessage response = await SendPlayerCommandInner(PlayerCommand.GetVolume).ConfigureAwait(false);
				return int.Parse(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Core can't get volume: {0}", e.Message);
				// On failure the method reports 100, not 0.
				return 100;
			}
		}

		public async Task<WallStatus> GetWallStatus()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetWallStatus).ConfigureAwait(false);
				// The reply value is itself JSON; a reply of "null" leaves configuration null, the
				// next line throws, and the method returns null.
				var configuration = JsonConvert.DeserializeObject<CoreWallStatus>(response.Value);
				return configuration.ToWallStatus();
			}
			catch (Exception e)
			{
				Logger.Debug($"Core can't get wall configuration: " + e.Message);
				return null;
			}
		}

		public async Task<CoreCmdResult> SetWallConfiguration(WallConfiguration configuration)
		{
			try
			{
				var coreWallConfig = CoreWallStatus.FromWallConfiguration(configuration);
				// The configuration is serialized to a JSON string and then carried as the value
				// inside the outer message JSON.
				string json = JsonConvert.SerializeObject(coreWallConfig);
				CoreMessage response = await PerformRequest(CoreCmdCode.SetWallConfiguration, value: json).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Core set wall configuration error: {0}", e.Message);
				return CoreCmdResult.Error;
			}
		}

		public async Task<TimeSpan> GetMediaPlaybackTime()
		{
			try
			{
				CoreMessage response = await SendPlayerCommandInner(PlayerCommand.GetPlaybackTime).ConfigureAwait(false);
				// Whole seconds only; a non-integer reply throws and gives TimeSpan.Zero.
				int seconds = int.Parse(response.Value);
				return TimeSpan.FromSeconds(seconds);
			}
			catch (Exception e)
			{
				Logger.Debug("Core can't parse media playback time response: {0}", e.Message);
				return TimeSpan.Zero;
			}
		}

		public void Seek(TimeSpan position, DateTimeOffset? time = null)
		{
			// Math.Round uses banker's rounding by default, so 90.6 s seeks to 91 and 2.5 s to 2.
			PlayerCommand cmd = PlayerCommand.Seek((int)Math.Round(position.TotalSeconds));
			Task.Run(() => SendPlayerCommandInner(cmd, time));
		}

		public async Task<StartBootloadStatus> WriteBootloader(string path, string deviceSerialNumber)
		{
			try
			{
				string message = $"{path};{deviceSerialNumber}";
				CoreMessage response = await PerformRequest(CoreCmdCode.WriteBootloader, value: message).ConfigureAwait(false);
				// Only "OK", "BUSY" and "ERROR" are recognised, matched exactly and
				// case-sensitively.
				switch (response.Value)
				{
					case "OK":
						return StartBootloadStatus.Ok;
					case "BUSY":
						return StartBootloadStatus.Busy;
					case "ERROR":
						return StartBootloadStatus.Error;
					default:
						// The unknown reply is thrown so the catch below logs it and returns
						// Error.
						throw new Exception("Unknown WriteBootloader response value: " + response.Value);
				}
			}
			catch (Exception e)
			{
				Logger.Debug("Core start bootloader write error: {0}", e.Message);
				return StartBootloadStatus.Error;
			}
		}

		public async Task<WriteBootloaderStatus> GetBootloaderStatus()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetBootloaderStatus).ConfigureAwait(false);
				string[] parts = response.Value.Split(';');
				int status = int.Parse(parts[0].Trim());
				// The second part is an integer percent turned into a fraction; "45" gives 0.45.
				float progress = int.Parse(parts[1].Trim()) * 0.01f;
				// The first part is cast to BootloaderStatus without range checking.
				return new WriteBootloaderStatus((BootloaderStatus)status, progress);
			}
			catch (Exception e)
			{
				Logger.Debug("Core can't bootloader status: {0}", e.Message);
				return null;
			}
		}

		public async Task<bool> IsLocalNtpClientEnabled()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetLocalNtpClient).ConfigureAwait(false);
				return bool.Parse(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Core get local ntp client enablederror: {0}", e.Message);
				return false;
			}
		}

		public Task SetLocalNtpClientEnabled(bool isEnabled)
		{
			// Unlike its neighbours this has no try, so a disconnected core or a failed reply
			// reaches the caller as an exception; the value is "True" or "False".
			return PerformRequest(CoreCmdCode.SetLocalNtpClient, value: isEnabled.ToString());
		}

		public async Task<CoreCmdResult> SetOperationMode(DeviceMode mode)
		{
			try
			{
				// The mode is sent as its numeric enum value.
				string value = ((int)mode).ToString();
				CoreMessage response = await PerformRequest(CoreCmdCode.SetOperationMode, value: value).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Core set operation mode error: {0}", e.Message);
				return CoreCmdResult.Error;
			}
		}

		public async Task<DeviceMode> GetOperationMode()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetOperationMode).ConfigureAwait(false);
				// The integer reply is cast to DeviceMode without checking that it is a defined
				// value.
				var mode = (DeviceMode)int.Parse(response.Value);
				return mode;
			}
			catch (Exception e)
			{
				Logger.Debug("Core get operation mode error: {0}", e.Message);
				// Any failure, including a disconnected core, reports Crm mode.
				return DeviceMode.Crm;
			}
		}

		public async Task<CoreCmdResult> StartWallActivation(WallActivationConfig config)
		{
			try
			{
				// The config goes out as JSON text inside the message value.
				string value = Utilities.SerializeJson(config);
				CoreMessage response = await PerformRequest(CoreCmdCode.WallActivateBox, value: value).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Core start wall activation error: {0}", e.Message);
				return CoreCmdResult.Error;
			}
		}

		public async Task<CoreCmdResult> SyncBoxNetworks(SyncNetworksMessage message)
		{
			try
			{
				// Same nesting as StartWallActivation, serialized with JsonConvert.
				string value = JsonConvert.SerializeObject(message);
				CoreMessage response = await PerformRequest(CoreCmdCode.SyncNetworksBox, value: value).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Sync box networks error: {0}", e.Message);
				return CoreCmdResult.Error;
			}
		}

		public async Task<int> GetUserEngineSpeed()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetUserEngineSpeed).ConfigureAwait(false);
				return int.Parse(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Get user engine speed error: {0}", e.Message);
				return 0;
			}
		}

		public async Task<CoreCmdResult> SetUserEngineSpeed(int engineSpeedRpm,
			IEnumerable<string> deviceSerialNumbers = null)
		{
			try
			{
				// 1500 rpm for ["A"] sends "1500;A".
				string message = $"{engineSpeedRpm};{JoinSerialNumbers(deviceSerialNumbers)}";
				CoreMessage response = await PerformRequest(CoreCmdCode.SetUserEngineSpeed, value: message).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Set user engine speed error: {0}", e.Message);
				return CoreCmdResult.Error;
			}
		}

		public async Task<CoreCmdResult> SetLicenses(DateTimeOffset date,
			DeviceLicense timeLicense,
			DeviceLicense syncLicense,
			DeviceLicense demoLicense)
		{
			try
			{
				// The date goes out as Unix seconds, followed by the three license codes in time,
				// sync, demo order.
				long unixTime = date.ToUnixTimeSeconds();
				string message = $"{unixTime};{timeLicense.Code};{syncLicense.Code};{demoLicense.Code}";
				CoreMessage response = await PerformRequest(CoreCmdCode.SetLicenses, value: message).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Core set licenses error: {0}", e.Message);
				return CoreCmdResult.Error;
			}
		}

		public async Task<bool> GetEmergencyStopStatus()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetAlarmStatus).ConfigureAwait(false);
				// Failures report false, the opposite default of IsEmergencyStopEnabled.
				return bool.Parse(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Get emergency stop status error: " + e.Message);
				return false;
			}
		}

		public async Task<CoreCmdResult> AddMediaToCoreDatabase(string mediaCoreName)
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.AddMediaToCoreDatabase,
					value: mediaCoreName).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Add media to core database error: " + e.Message);
				return CoreCmdResult.Error;
			}
		}

		public void SetCrmPlaylist()
		{
			// Sends the SetPlaylist code with no value and no reply wait, unlike SetPlaylist,
			// which uses SetAppPlaylist.
			SendMessage(CoreCmdCode.SetPlaylist);
		}

		public async Task<FirmwareSettings> GetFirmwareSettings()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetFirmwareSettings).ConfigureAwait(false);
				var settings = Utilities.DeserializeJson<FirmwareSettings>(response.Value);
				return settings;
			}
			catch (Exception e)
			{
				Logger.Debug("Get firmware settigns error: " + e.Message);
				return null;
			}
		}

		public async Task<int?> GetBrightness()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetBrightness).ConfigureAwait(false);
				// The nullable result lets callers tell a failure (null) from a real brightness of
				// 0.
				return int.Parse(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Get brightness error: {0}", e.Message);
				return null;
			}
		}

		public async Task<CoreCmdResult> SetBrightness(int value)
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.SetBrightness, value: value.ToString()).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Set brightness error: " + e.Message);
				return CoreCmdResult.Error;
			}
		}

		public async Task<CoreCmdResult> EraseWallDevicesContent(IEnumerable<string> deviceSerialNumbers)
		{
			try
			{
				// Null serial numbers send an empty value.
				string message = JoinSerialNumbers(deviceSerialNumbers);
				CoreMessage response = await PerformRequest(CoreCmdCode.EraseWallDevicesContent, value: message).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Clear wall devices content error: " + e.GetMessage());
				return CoreCmdResult.Error;
			}
		}

		public async Task<bool> IsEmergencyStopEnabled()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetEmergencyStop).ConfigureAwait(false);
				return bool.Parse(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Get emergency stop error: {0}", e.Message);
				// Failures report true, so an unreachable core looks like emergency stop enabled.
				return true;
			}
		}

		public async Task<CoreCmdResult> SetEmergencyStopEnabled(bool enabled, IEnumerable<string> deviceSerialNumbers = null)
		{
			try
			{
				// Sends bool text plus serials, for example "True;A;B", or "False;" for all
				// devices.
				CoreMessage response = await PerformRequest(CoreCmdCode.SetEmergencyStop,value: $"{enabled};{JoinSerialNumbers(deviceSerialNumbers)}").ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Set emergency stop mode error: " + e.GetMessage());
				return CoreCmdResult.Error;
			}
		}

		public async Task<string> GetTimeZone()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.GetTimeZone).ConfigureAwait(false);
				// The raw reply value is returned unparsed.
				return response.Value;
			}
			catch (Exception e)
			{
				Logger.Debug("Get time zone error: " + e.GetMessage());
				return null;
			}
		}

		public async Task<CoreCmdResult> SetTimeZone(string timeZone)
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.SetTimeZone, value: timeZone).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Set time zone error: " + e.GetMessage());
				return CoreCmdResult.Error;
			}
		}

		public async Task<(DateTime?, bool?)> GetLastSyncDate()
		{
			try
			{
				CoreMessage response = await PerformRequest(CoreCmdCode.SyncTime).ConfigureAwait(false);
				string[] parts = response.Value.Split(';');
				// The reply is split on ';' and the first part is read as a command result.
				CoreCmdResult result = CoreUtils.ParseCmdResult(parts[0]);
				if (result == CoreCmdResult.Error)
				{
					// Core firmware response: date is not set value is bool, otherwise the value is DateTime. Workaround.
					bool localNtpEnabled = bool.Parse(parts[1]);
					return (null, localNtpEnabled);
				}
				if (result == CoreCmdResult.Ok)
				{
					// On Ok the second part is parsed by DateTime.Parse using the current culture.
					DateTime date = DateTime.Parse(parts[1]);
					return (date, null);
				}
				// Any other result gives (null, null), the same as a failure.
				return (null, null);
			}
			catch (Exception e)
			{
				Logger.Debug("Get sync time error: " + e.GetMessage());
				return (null, null);
			}
		}

		public async Task<CoreCmdResult> PlayMediaOnce(string mediaCoreName, DateTimeOffset? time = null)
		{
			try
			{
				// With no time the message is "name;" and keeps the trailing separator.
				string message = $"{mediaCoreName};{GetDelayTimeString(time)}";
				CoreMessage response = await PerformRequest(CoreCmdCode.PlayMediaOnce, value: message).ConfigureAwait(false);
				return CoreUtils.ParseCmdResult(response.Value);
			}
			catch (Exception e)
			{
				Logger.Debug("Play media once error: {0}", e.Message);
				return CoreCmdResult.Error;
			}
		}

		/// <summary>
		/// Maps a license type to the command that sets its license; SetLicense uses it outside any
		/// try.
		/// </summary>
		private static CoreCmdCode GetCmdCodeForLicense(LicenseType type)
		{
			switch (type)
			{
				case LicenseType.Sync:
					return CoreCmdCode.EndLicenseSync;
				case LicenseType.Demo:
					return CoreCmdCode.EndLicenseDemo;
				case LicenseType.Time:
					return CoreCmdCode.EndLicenseTime;
				default:
					throw new ArgumentOutOfRangeException($"Unknown {nameof(LicenseType)} value: {type}");
			}
		}

		/// <summary>
		/// Used only for the error log line in PerformRequest.
		/// </summary>
		private static string GetCmdInfo(CoreCmdCode code, string value)
		{
			return string.IsNullOrEmpty(value) ? $"{code}" : $"{code}, value: {value}";
		}

		/// <summary>
		/// Maps a license type to the query for its end time; GetLicense uses it inside its try.
		/// </summary>
		private static CoreCmdCode GetCmdCodeForLicenseInfo(LicenseType type)
		{
			switch (type)
			{
				case LicenseType.Sync:
					return CoreCmdCode.GetLicenseSyncEnd;
				case LicenseType.Demo:
					return CoreCmdCode.GetLicenseDemoEnd;
				case LicenseType.Time:
					return CoreCmdCode.GetLicenseTimeEnd;
				default:
					throw new ArgumentOutOfRangeException($"Unknown {nameof(LicenseType)} value: {type}");
			}
		}
	}
}
