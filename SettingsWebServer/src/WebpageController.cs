/*
 * Serves the device settings webpage: each public handler turns a web request into calls on the
 * injected Wi‑Fi, media, colour, device and activation services and answers with a status code, a
 * JSON string or a converted Result. Most handlers parse a small JSON body, delegate to one
 * service and return. Status codes and strings are returned where a WebResponse is expected, so
 * the implicit conversions to WebResponse carry most answers. Activation runs in two steps:
 * HandleActivateRequest starts ActivateDevice in the background and returns polling parameters,
 * and HandleActivateResultRequest later reads BaseRequestController.LastActivationResponse to
 * report the outcome. The internal ToModel and ToCredentials helpers convert the webpage IP and
 * proxy objects into the models the Wi‑Fi manager saves, and the brightness helpers convert
 * between 1-based webpage positions and real level values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Box;
using PelriVel.SingleApp;
using PelriVel.Webpage;
using PelriVel.Wifi;
using PelriVel.WebServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebRequest = PelriVel.WebServer.WebRequest;
using WebResponse = PelriVel.WebServer.WebResponse;

namespace SettingsWebServer
{
    /// <summary>
    /// Has no state besides get-only properties assigned once in the constructor; every handler
    /// reads or changes device state through those services.
    /// </summary>
    public class WebpageController : IWebpageController
    {
        public IWallManager WallManager { get; }

        public ICoreService CoreService { get; }

        public IWifiManager WifiManager { get; }

        public IMediaPlayer MediaPlayer { get; }

        public IMediaLibrary MediaLibrary { get; }

        public IMessageManager MessageManager { get; }

        public IEngineSpeedController RpmController { get; }

        public IDeviceModeManager DeviceModeManager { get; }

        public IInfoTableProvider InfoTableProvider { get; }

        public IDeviceInfoProvider DeviceInfoProvider { get; }

        public IDeviceTypeProvider DeviceTypeProvider { get; }

        public IDeviceResetHandler DeviceResetHandler { get; }

        public IDeviceModelProvider DeviceModelProvider { get; }

        /// <summary>
        /// ActivateDevice authorizes the tokens it holds once activation succeeds.
        /// </summary>
        public IWebpageTokenProvider SessionTokenProvider { get; }

        public IColorSettingsManager ColorSettingsManager { get; }

        public IBaseRequestController BaseRequestController { get; }

        public IWallSyncStatusProvider WallSyncStatusProvider { get; }

        /// <summary>
        /// Supplies the activation polling interval and count that HandleActivateRequest returns.
        /// </summary>
        public WebpageConfig Config { get; }

        /// <summary>
        /// Assigns each dependency with no null checks, so a null service only shows up when a
        /// handler first uses it.
        /// </summary>
        public WebpageController(
            ICoreService coreService,
            IWifiManager wifiManager,
            IMediaPlayer mediaPlayer,
            IMediaLibrary mediaLibrary,
            IMessageManager messageManager,
            IDeviceModeManager deviceModeManager,
            IInfoTableProvider infoTableProvider,
            IColorSettingsManager colorSettingsManager,
            IDeviceTypeProvider deviceTypeProvider,
            IDeviceResetHandler deviceResetHandler,
            IBaseRequestController baseRequestController,
            IWallSyncStatusProvider wallSyncStatusProvider,
            IDeviceModelProvider deviceModelProvider,
            IDeviceInfoProvider deviceInfoProvider,
            IEngineSpeedController rpmController,
            IWebpageTokenProvider sessionTokenProvider,
            IWallManager wallManager,
            WebpageConfig config)
        {
            CoreService = coreService;
            WifiManager = wifiManager;
            MediaPlayer = mediaPlayer;
            MediaLibrary = mediaLibrary;
            MessageManager = messageManager;
            SessionTokenProvider = sessionTokenProvider;
            WallManager = wallManager;
            RpmController = rpmController;
            DeviceModeManager = deviceModeManager;
            InfoTableProvider = infoTableProvider;
            ColorSettingsManager = colorSettingsManager;
            DeviceTypeProvider = deviceTypeProvider;
            DeviceResetHandler = deviceResetHandler;
            BaseRequestController = baseRequestController;
            WallSyncStatusProvider = wallSyncStatusProvider;
            DeviceModelProvider = deviceModelProvider;
            DeviceInfoProvider = deviceInfoProvider;
            Config = config;
        }

        /// <summary>
        /// Reads nothing from the request and always answers 200 OK through the
        /// HttpStatusCode-to-WebResponse conversion.
        /// </summary>
        public async Task<WebResponse> VerifyKeys(WebRequest request)
        {
            return HttpStatusCode.OK;
        }

        public async Task<WebResponse> AddNetwork(WebRequest request)
        {
            // The body must look like {"addNetwork": {...}}; if the key is missing, json is null
            // and the indexers below throw instead of returning an error message.
            var requestJson = JObject.Parse(Utilities.AsString(request.Content));
            var json = requestJson["addNetwork"];

            // The SSID is trimmed but the password is not, so leading or trailing spaces stay part
            // of the password.
            string ssid = json["NetworkSSID"].ToString().Trim();
            string password = json["Password"].ToString();
            // isHidden is optional: when the key is absent the null-conditional yields null and
            // the value falls back to false.
            bool isHidden = json["isHidden"]?.ToObject<bool>() ?? false;
            // The security text is checked before anything reaches the controller, so an unknown
            // type becomes a "danger" message and no network is added.
            if (!Utils.TryParseSecurityType(json["Security"].ToString(), out var security))
            {
                return GetEditNetworkResponseJson("Unknown security type", null, true);
            }

            // eapOptions is null, so this handler only adds networks that need no EAP settings.
            var result = BaseRequestController.AddNetwork(ssid, security, password, isHidden, eapOptions: null);
            if (!result.IsOk)
            {
                return GetEditNetworkResponseJson(result.Message, null, true);
            }

            // On success the added SSID is echoed only when the controller reports one; otherwise
            // the field is serialized as null.
            if (result.Ssid != null)
            {
                return GetEditNetworkResponseJson(result.Message, result.Ssid, false);
            }

            return GetEditNetworkResponseJson(result.Message, null, false);
        }

        /// <summary>
        /// Builds the JSON the network form shows. Errors give
        /// {"EditNetworkResponse":{"Text":..,"Type":"danger"}} with no AddedNetworkSsid key.
        /// Successes use "success" and always include AddedNetworkSsid, which Json.NET writes as
        /// null by default when no SSID was given.
        /// </summary>
        private static string GetEditNetworkResponseJson(
            string text,
            string addedNetworkSsid = null,
            bool isError = true)
        {
            var type = isError ? "danger" : "success";
            if (isError)
            {
                return JsonConvert.SerializeObject(
                    new
                    {
                        EditNetworkResponse = new
                        {
                            Text = text,
                            Type = type
                        }
                    });
            }

            return JsonConvert.SerializeObject(new
            {
                EditNetworkResponse = new
                {
                    Text = text,
                    Type = type
                },
                AddedNetworkSsid = addedNetworkSsid
            });
        }

        /// <summary>
        /// Any non-OK status from RemoveNetwork is passed back unchanged with no body; only OK
        /// becomes {"success":true}.
        /// </summary>
        public async Task<WebResponse> DeleteNetwork(WebRequest request)
        {
            string networkName = request.GetJsonField<string>("forgetNetwork");
            var resultCode = BaseRequestController.RemoveNetwork(networkName);
            if (resultCode != HttpStatusCode.OK)
            {
                return resultCode;
            }

            return JsonConvert.SerializeObject(new
            {
                success = true
            });
        }

        /// <summary>
        /// Copies IsVlan and Id into a VlanConfig and saves it without any range check here, then
        /// answers OK.
        /// </summary>
        public async Task<WebResponse> SetVlanSettings(WebRequest request)
        {
            var vlanSettings = request.DeserializeBody<VlanSettings>();
            var config = new VlanConfig(vlanSettings.IsVlan, vlanSettings.Id);
            WifiManager.SaveVlanSettings(config);
            return HttpStatusCode.OK;
        }

        /// <summary>
        /// Mirrors SetVlanSettings by turning the stored VlanConfig back into the same VlanSettings
        /// shape.
        /// </summary>
        public async Task<WebResponse> GetVlanSettings(WebRequest request)
        {
            var config = WifiManager.VlanSettings;
            var settings = new VlanSettings(config.IsEnabled, config.Id);
            return Utilities.SerializeJson(settings);
        }

        /// <summary>
        /// Looks up a saved network by the name in "editNetwork"; an unknown name gives 400 with
        /// the name in the message.
        /// </summary>
        public async Task<WebResponse> EditNetwork(WebRequest request)
        {
            string networkName = request.GetJsonField<string>("editNetwork");
            var network = WifiManager.GetSavedNetwork(networkName);
            if (network == null)
            {
                return new WebResponse(HttpStatusCode.BadRequest, "can't find network with " + networkName + " name");
            }

            // The EAP check comes first so EAP networks also get their method, identity and
            // certificate flag.
            if (network is EapNetworkConfig eapNetwork)
            {
                return GetEapNetworkJson(eapNetwork);
            }

            return GetNetworkJson(network);
        }

        /// <summary>
        /// Sends SSID, security type and hidden flag only; no password is sent back.
        /// </summary>
        private string GetNetworkJson(INetworkConfig network)
        {
            return JsonConvert.SerializeObject(new
            {
                EditScreen = new
                {
                    NetworkSSID = network.Ssid,
                    Security = Utils.SecurityTypeToString(network.SecurityType),
                    IsHidden = network.Hidden
                }
            });
        }

        /// <summary>
        /// ClientCertPath is a boolean that says whether a certificate path is set; the path itself
        /// is not sent.
        /// </summary>
        private string GetEapNetworkJson(EapNetworkConfig network)
        {
            return JsonConvert.SerializeObject(new
            {
                EditScreen = new
                {
                    NetworkSSID = network.Ssid,
                    Security = Utils.SecurityTypeToString(network.SecurityType),
                    IsHidden = network.Hidden,
                    EapMethod = Utils.EapMethodToString(network.EapMethod),
                    ClientCertPath = network.ClientCertificatePath != null,
                    Identity = network.Identity
                }
            });
        }

        public async Task<WebResponse> EraseContent(WebRequest request)
        {
            // Null-conditionals make this null when no wall status or wall config is cached, and
            // that null is passed straight to EraseContent.
            var deviceSerialNumbers = WallManager.CachedWallStatus?.WallConfig?.DeviceSerialNumbers;
            var result = await DeviceResetHandler.EraseContent(deviceSerialNumbers).ConfigureAwait(false);
            return WebServerUtils.ResultToWebResponse(result);
        }

        public async Task<WebResponse> GetActivationState(WebRequest request)
        {
            // Only the Ok status counts as activated; every other status reports false.
            bool isActivated = DeviceInfoProvider.GetActivationStatus() == DeviceActivationStatus.Ok;
            WebpageActivationStateResponse response = new WebpageActivationStateResponse(isActivated);
            return Utilities.SerializeJson(response);
        }

        public async Task<WebResponse> GetDeviceInfo(WebRequest request)
        {
            var response = await InfoTableProvider.GetDeviceInfoModel().ConfigureAwait(false);
            return Utilities.SerializeJson(response);
        }

        public async Task<WebResponse> GetDeviceMode(WebRequest request)
        {
            // Maps the internal DeviceMode to the webpage enum through Utils; SetDeviceMode
            // converts back with a plain cast.
            var deviceMode = Utils.GetWebpageDeviceMode(DeviceModeManager.DeviceMode);
            return Utilities.SerializeJson(new DeviceModeResponse(deviceMode));
        }

        public async Task<WebResponse> GetDiagnosticScreenStatus(WebRequest request)
        {
            return JsonConvert.SerializeObject(
                new
                {
                    Enabled = BaseRequestController.IsDiagnosticScreenActive
                });
        }

        public async Task<WebResponse> GetIpSettings(WebRequest request)
        {
            var ipSettings = WifiManager.IpSettings;
            // The first argument is the negation of IsStatic. When there is no StaticIpConfig,
            // every address field is null. The netmask is sent as its Value, not as text.
            var config = new WebpageIpSettings(
                !ipSettings.IsStatic,
                ipSettings.StaticIpConfig?.Address?.ToString(),
                ipSettings.StaticIpConfig?.Netmask?.Value,
                ipSettings.StaticIpConfig?.Gateway?.ToString(),
                ipSettings.StaticIpConfig?.Dns1?.ToString(),
                ipSettings.StaticIpConfig?.Dns2?.ToString());
            return Utilities.SerializeJson(config);
        }

        public async Task<WebResponse> SetIpSettings(WebRequest request)
        {
            // Parsing, conversion and saving all sit inside the try, so a bad address from ToModel
            // or a failing save becomes a JSON body with ErrorMessage instead of an exception.
            try
            {
                var config = request.DeserializeBody<WebpageIpSettings>();
                var ipSettings = ToModel(config);
                WifiManager.SaveIpSettings(ipSettings);
                return HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                return Utilities.SerializeJson(new { ErrorMessage = ex.GetMessage() });
            }
        }

        public async Task<WebResponse> GetNetworks(WebRequest request)
        {
            // The visible network names and the saved SSIDs are built independently, so one SSID
            // can appear in both lists.
            var availableNetworks = WifiManagerExtensions.GetAvailableUserNetworkNames(WifiManager).ToList();
            var knownNetworks = WifiManagerExtensions.GetKnownUserNetworks(WifiManager).Select(c => c.Ssid).ToList();
            var response = new { AvailableNetworks = availableNetworks, SavedNetworks = knownNetworks };
            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// Wraps the playlist list with the wall-sync flag and whether the device type is Box.
        /// </summary>
        public async Task<WebResponse> GetPlaylists(WebRequest request)
        {
            bool isWallSynced = WallSyncStatusProvider.IsWallSynced();
            bool isBox = DeviceTypeProvider.DeviceType == DeviceType.Box;
            var playlists = await GetPlaylists().ConfigureAwait(false);
            var response = new
            {
                IsBox = isBox,
                Playlists = playlists,
                IsWallSynced = isWallSynced
            };

            return Utilities.SerializeJson(response);
        }

        /// <summary>
        /// Fetches the playing entity once before the loop, so every playlist is compared with the
        /// same snapshot. Only playlists whose path IsUserPlaylist accepts are kept. Each one is
        /// converted to the single-app form, and its items are reduced to name and repeat count.
        /// </summary>
        public async Task<List<PlaylistResponse>> GetPlaylists()
        {
            var playingEntity = await MediaLibrary.GetPlayingEntity().ConfigureAwait(false);
            return MediaLibrary
                .Playlists
                .Where(p => MediaLibrary.IsUserPlaylist(p.Info.Path))
                .Select(playlist =>
                {
                    var singleAppPlaylist = SingleAppUtils.ToSingleAppPlaylist(
                        playlist.Info.Name,
                        playlist.Info.Id,
                        playlist.Playlist,
                        MediaLibrary);
                    bool isPlaying = MediaUtils.AreSame(playlist.Info, playingEntity);
                    return new PlaylistResponse(
                        singleAppPlaylist.Id,
                        singleAppPlaylist.Name,
                        isPlaying,
                        singleAppPlaylist.Items
                            .Select(i => new WebpagePlaylistMediaItem(i.Name, i.Repeats))
                            .ToList());
                })
                .ToList();
        }

        public async Task<WebResponse> GetSerialNumber(WebRequest request)
        {
            // The device type string is derived from both the device type and the model.
            string deviceType = Utils.GetWebpageDeviceType(DeviceTypeProvider.DeviceType, DeviceModelProvider.DeviceModel);
            WebpageSerialNumberResponse response = new WebpageSerialNumberResponse(
                InfoTableProvider.GetSerialNumber(),
                deviceType);
            return Utilities.SerializeJson(response);
        }

        public async Task<WebResponse> HandleActivateRequest(WebRequest request)
        {
            // The email is trimmed; a missing "Email" field makes Trim throw before activation
            // starts.
            string email = request.GetJsonField<string>("Email").Trim();
            // The task is not awaited, so the response goes out at once while activation
            // continues; its outcome is read later by HandleActivateResultRequest.
            Task.Run(() => ActivateDevice(email));
            // The interval is converted to whole milliseconds, so 2.5 seconds becomes 2500; any
            // fractional millisecond is cut off by the cast.
            int activationRequestIntervalMs = (int)Config.ActivationRequestInterval.TotalMilliseconds;
            string responseJson = JsonConvert.SerializeObject(new
            {
                RequestInterval = activationRequestIntervalMs,
                RequestCount = Config.ActivationRequestCount
            });
            return new WebResponse(HttpStatusCode.OK, responseJson);
        }

        /// <summary>
        /// Only an Ok result authorizes the tokens, and then it authorizes every token currently in
        /// the provider; other results leave the tokens unchanged.
        /// </summary>
        private async Task ActivateDevice(string email)
        {
            var result = await BaseRequestController.ActivateDevice(email).ConfigureAwait(false);
            if (result.Result == ActivationResult.Ok)
            {
                foreach (var token in SessionTokenProvider.Tokens)
                {
                    token.Authorize();
                }
            }
        }

        public async Task<WebResponse> HandleActivateResultRequest(WebRequest request)
        {
            // Until a response exists, IsReady is false and a placeholder CoreExceptionError with
            // "Request is not completed" drives the messages and button.
            var lastActivationResponse = BaseRequestController.LastActivationResponse;
            bool isReady = lastActivationResponse != null;
            var result = lastActivationResponse ?? new ActivationResponse(
                             ActivationResult.CoreExceptionError,
                             "Request is not completed");
            // Name-resolution, proxy, authentication and EAP-TLS failures send the button to the
            // networks page; Ok and any other result go to the index.
            var activationButtonRoute =
                result.Result switch
                {
                    ActivationResult.Ok => ViewRoutes.Index,
                    ActivationResult.TargetServerCannotBeResolved => ViewRoutes.Networks,
                    ActivationResult.ProxyAuthenticationRequired => ViewRoutes.Networks,
                    ActivationResult.AuthenticationFailed => ViewRoutes.Networks,
                    ActivationResult.EapTlsAuthenticationFailed => ViewRoutes.Networks,
                    _ => ViewRoutes.Index
                };
            // Any device type other than Solo gets the Box route. For example,
            // AuthenticationFailed on a Solo device gives Networks.SoloRoute with Status "error".
            string activationButtonUrl = DeviceTypeProvider.DeviceType == DeviceType.Solo ?
                activationButtonRoute.SoloRoute :
                activationButtonRoute.BoxRoute;
            string responseJson = JsonConvert.SerializeObject(new
            {
                IsReady = isReady,
                Status = result.Result == ActivationResult.Ok ? "success" : "error",
                ResultMessage = MessageManager.GetMessage("ActivationResult", result.Result),
                ResultErrorMessage = result.ErrorMessage,
                ButtonText = MessageManager.GetMessage("ActivationResultButtonText", result.Result),
                ButtonUrl = activationButtonUrl
            });

            return responseJson;
        }

        /// <summary>
        /// An unknown id fails with InvalidArgument. If the index is 0 or the playlist is not the
        /// one playing, the playlist is started at that index. Otherwise the player jumps within
        /// the current playback. When Index is 0, short-circuiting skips fetching the playing
        /// entity.
        /// </summary>
        public async Task<Result> PlayPlaylist(WebpagePlayPlaylistRequest request)
        {
            var playlist = MediaLibrary.GetPlaylist(request.Id);
            if (playlist == null)
            {
                var result = Result.Fail(ApiErrors.InvalidArgument, "Can't find playlist with id: " + request.Id);
                return result;
            }

            if (request.Index == 0 || !MediaUtils.AreSame(playlist.Info, await MediaLibrary.GetPlayingEntity().ConfigureAwait(false)))
            {
                return await MediaPlayer.PlayPlaylist(playlist, request.Index).ConfigureAwait(false);
            }

            // Webpage positions differ from the core player's positions, so the index is converted
            // with AppToCoreIndex before GoTo.
            int coreIndex = playlist.Playlist.AppToCoreIndex(request.Index);
            return await MediaPlayer.SendPlayerCommand(PlayerCommand.GoTo(coreIndex)).ConfigureAwait(false);
        }

        public async Task<WebResponse> PlayPlaylist(WebRequest request)
        {
            // Deserializes the whole body into the request object and maps the Result with the
            // shared helper.
            WebpagePlayPlaylistRequest playRequest = Utilities.DeserializeJson<WebpagePlayPlaylistRequest>(Utilities.AsString(request.Content));
            Result result = await PlayPlaylist(playRequest).ConfigureAwait(false);
            return WebServerUtils.ResultToWebResponse(result);
        }

        public async Task<WebResponse> ResetDevice(WebRequest request)
        {
            // Nothing is awaited here; OK is returned as soon as the ResetDevice call returns.
            DeviceResetHandler.ResetDevice();
            return HttpStatusCode.OK;
        }

        public async Task<WebResponse> RotateDevice(WebRequest request)
        {
            var json = JObject.Parse(Utilities.AsString(request.Content));
            int rotation = json["rotation"].ToObject<int>();
            // An optional "deviceName" limits the rotation to that one device; without it the
            // serial list is null.
            var deviceSerialNumbers = GetDeviceSerialNumbers(json);

            BaseRequestController.RotateScreen(rotation, deviceSerialNumbers);
            return HttpStatusCode.OK;
        }

        public async Task<WebResponse> SendPlayerCommand(WebRequest request)
        {
            var playRequest = request.GetJsonField<SingleAppPlayerCmdCode>("command");
            // The single-app command code is converted to a PlayerCommand before it is sent.
            var command = PlayerCommand.FromSingleAppPlayerCmdCode(playRequest);
            var result = await MediaPlayer.SendPlayerCommand(command).ConfigureAwait(false);
            return WebServerUtils.ResultToWebResponse(result);
        }

        public async Task<WebResponse> SetDeviceMode(WebRequest request)
        {
            var response = request.GetJsonField<WebpageDeviceMode>("deviceMode");
            // A cast between enums keeps the underlying number, so this relies on
            // WebpageDeviceMode and DeviceMode having matching values.
            var result = await DeviceModeManager.SetDeviceMode((DeviceMode)response).ConfigureAwait(false);
            return WebServerUtils.CoreCmdResultToWebResponse(result);
        }

        public async Task<WebResponse> SetDiagnosticScreenStatus(WebRequest request)
        {
            JObject json = JObject.Parse(Utilities.AsString(request.Content));
            bool enableDiagnosticScreen = json["enableScreen"].ToObject<bool>();
            var deviceSerialNumbers = GetDeviceSerialNumbers(json);

            await BaseRequestController
                .SetDiagnosticScreenActive(enableDiagnosticScreen, deviceSerialNumbers)
                .ConfigureAwait(false);
            // Echoes the requested value rather than reading the state back after the call.
            return JsonConvert.SerializeObject(new { Enabled = enableDiagnosticScreen });
        }

        /// <summary>
        /// Returns a one-element array holding "deviceName" as text, for example ["A1"] for
        /// {"deviceName":"A1"}, or null when the key is absent.
        /// </summary>
        private string[] GetDeviceSerialNumbers(JObject json)
        {
            if (json.TryGetValue("deviceName", out var currentDeviceName))
            {
                return new[] { currentDeviceName.ToString() };
            }

            return null;
        }

        public async Task<WebResponse> SetEngineSpeed(WebRequest request)
        {
            int engineSpeedRpm = request.GetJsonField<int>("rpm");
            var result = await RpmController.SetUserEngineSpeed(engineSpeedRpm).ConfigureAwait(false);
            return WebServerUtils.CoreCmdResultToWebResponse(result);
        }

        public async Task<WebResponse> SetLocalNtpClientEnabled(WebRequest request)
        {
            bool isEnabled = request.GetJsonField<bool>("ntp");
            // The NTP change is applied only when the device is activated; otherwise it is
            // silently skipped, yet OK is returned in both cases.
            if (DeviceInfoProvider.GetActivationStatus() == DeviceActivationStatus.Ok)
            {
                CoreService.SetLocalNtpClientEnabled(isEnabled);
            }

            return HttpStatusCode.OK;
        }

        public async Task<WebResponse> SetVolume(WebRequest request)
        {
            int volume = request.GetJsonField<int>("volume");
            // The volume is passed on unchanged, with no range check here.
            MediaPlayer.SetVolume(volume);
            return HttpStatusCode.OK;
        }

        public async Task<WebResponse> SetEnginePower(WebRequest request)
        {
            var powerString = request.GetJsonField<string>("power").Trim();
            bool isTurnedOn = true;
            // Only the exact trimmed text "off" turns the engine off; "OFF", "" or any other value
            // turns it on. The change goes to the broadcast device list.
            if (powerString == "off")
            {
                isTurnedOn = false;
            }

            CoreService.SetEnginePower(isTurnedOn, Constants.BroadcastDeviceList);
            return HttpStatusCode.OK;
        }

        public async Task<WebResponse> GetBrightness(WebRequest request)
        {
            var response = GetBrightnessResponse();
            return Utilities.SerializeJson(response);
        }

        /// <summary>
        /// Reports the level count, the 1-based current position and a fixed 1. With levels
        /// [20,50,100] and brightness 50 this gives (3, 2, 1). A single level is reported as a
        /// count of 0.
        /// </summary>
        public WebpageBrightnessResponse GetBrightnessResponse()
        {
            int brightness = ToWebpageBrightness(ColorSettingsManager.Brightness);
            int levelCount = ColorSettingsManager.BrightnessLevels.Count;
            if (levelCount == 1)
            {
                levelCount = 0;
            }

            return new WebpageBrightnessResponse(levelCount, brightness, 1);
        }

        public async Task<WebResponse> SetBrightness(WebRequest request)
        {
            int brightness = request.GetJsonField<int>("brightness");
            // The webpage sends a 1-based position, which FromWebpageBrightness turns into the
            // real level value before it is set.
            var result = await ColorSettingsManager.SetBrightness(FromWebpageBrightness(brightness)).ConfigureAwait(false);
            return WebServerUtils.CoreCmdResultToWebResponse(result);
        }

        /// <summary>
        /// Returns the 1-based position of the level whose Value matches; a value not in the list
        /// gives FindIndex -1 and so 0. With levels [20,50,100], 100 gives 3.
        /// </summary>
        public int ToWebpageBrightness(int brightness)
        {
            var brightnessLevels = ColorSettingsManager.BrightnessLevels.ToList();
            return brightnessLevels.FindIndex(l => l.Value == brightness) + 1;
        }

        /// <summary>
        /// Reverses ToWebpageBrightness: position 2 reads BrightnessLevels[1], for example 50.
        /// </summary>
        public int FromWebpageBrightness(int webpageBrightness)
        {
            return ColorSettingsManager.BrightnessLevels[webpageBrightness - 1].Value;
        }
        public async Task<WebResponse> GetProxySettings(WebRequest request)
        {
            var proxySettings = WifiManager.ProxySettings;
            // No stored proxy is reported as WebpageProxySettings.Empty.
            if (proxySettings == null)
            {
                return Utilities.SerializeJson(WebpageProxySettings.Empty);
            }

            // Without credentials, isAuth is false and user and password are empty strings rather
            // than null.
            bool isAuth = proxySettings.Credentials != null;
            string user = proxySettings.Credentials?.Username ?? "";
            string password = proxySettings.Credentials?.Password ?? "";
            WebpageProxySettings settings = new WebpageProxySettings(
                false,
                proxySettings.Scheme,
                proxySettings.Address.Value,
                proxySettings.Port.Value,
                isAuth,
                user,
                password);
            return Utilities.SerializeJson(settings);
        }


        public async Task<WebResponse> SetProxySettings(WebRequest request)
        {
            // Same pattern as SetIpSettings. An auto request makes ToModel return null, and that
            // null is what SaveProxySettings receives.
            try
            {
                var webpageProxy = request.DeserializeBody<WebpageProxySettings>();
                var proxySettings = ToModel(webpageProxy);
                WifiManager.SaveProxySettings(proxySettings);
                return HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                return Utilities.SerializeJson(new { ErrorMessage = ex.GetMessage() });
            }
        }

        public async Task<WebResponse> GetColorSettings(WebRequest request)
        {
            var settings = ColorSettingsManager.ColorSettings;
            // IsSupported is just a null check; Rgb is the settings object, or null when
            // unsupported.
            return Utilities.SerializeJson(new
            {
                IsSupported = settings != null,
                Rgb = settings
            });
        }

        /// <summary>
        /// Not async: whatever SetColorSettings returns goes to CoreCmdResultToWebResponse, and
        /// that task is returned directly.
        /// </summary>
        public Task<WebResponse> SetColorSettings(WebRequest request)
        {
            var settings = request.GetJsonField<ColorSettings>("rgb");
            var result = ColorSettingsManager.SetColorSettings(settings);
            return WebServerUtils.CoreCmdResultToWebResponse(result);
        }

        public async Task<WebResponse> SetColorSettingsEnabled(WebRequest request)
        {
            bool enabled = request.GetJsonField<bool>("enabled");

            // Enabling changes nothing on the device; it only returns the current colour settings
            // read from CoreService.
            if (enabled)
            {
                var currentColorSettings = await CoreService.GetColorSettings().ConfigureAwait(false);
                return Utilities.SerializeJson(new
                {
                    ColorSettings = currentColorSettings
                });
            }

            // Disabling sets brightness to the raw value 100, not to a webpage position converted
            // through FromWebpageBrightness.
            await ColorSettingsManager.SetBrightness(100).ConfigureAwait(false);
            return HttpStatusCode.OK;
        }

        public async Task<WebResponse> GetEngineAccess(WebRequest request)
        {
            var model = DeviceModelProvider.DeviceModel;
            // The Video, Digital, Pro3 and Pro4 models get 403 Forbidden; every other model gets
            // 200.
            bool isEngineAccessDenied =
                    model == DeviceModel.Video ||
                    model == DeviceModel.Digital ||
                    model == DeviceModel.Pro3 ||
                    model == DeviceModel.Pro4;

            if (isEngineAccessDenied)
            {
                return HttpStatusCode.Forbidden;
            }

            return HttpStatusCode.OK;
        }

        public async Task<WebResponse> GetEmergencyStopMode(WebRequest request)
        {
            bool enabled = await CoreService.IsEmergencyStopEnabled().ConfigureAwait(false);
            var response = new EmergencyStopModeMessage(enabled);
            return Utilities.SerializeJson(response);
        }

        public Task<WebResponse> SetEmergencyStopMode(WebRequest request)
        {
            var message = request.DeserializeBody<EmergencyStopModeMessage>();
            // The emergency-stop change is sent to the broadcast device list, and its pending
            // result is mapped without awaiting it here.
            var coreCmdResultTask = CoreService.SetEmergencyStopEnabled(
                message.IsEnabled,
                Constants.BroadcastDeviceList);
            return WebServerUtils.CoreCmdResultToWebResponse(coreCmdResultTask);
        }


        public async Task<WebResponse> GetHiddenNetworkAvailability(WebRequest request)
        {
            // Answers with a status code only: 200 when hidden networks are available, 403 when
            // they are not.
            return DeviceInfoProvider.HiddenNetworksAvailable ? HttpStatusCode.OK : HttpStatusCode.Forbidden;
        }

        internal static IpSettingsConfig ToModel(WebpageIpSettings config)
        {
            if (config.IsAuto)
            {
                return IpSettingsConfig.DhcpConfig;
            }

            var dns2 = string.IsNullOrEmpty(config.Dns2) ? null : IPAddress.Parse(config.Dns2);
            var staticIpConfig = new StaticIpConfig(
                IPAddress.Parse(config.Ip),
                new Netmask(config.Netmask),
                IPAddress.Parse(config.Gateway),
                IPAddress.Parse(config.Dns1),
                dns2);
            return new IpSettingsConfig(staticIpConfig);
        }

        /// <summary>
        /// Credentials exist only when IsAuth is set; otherwise null is returned even if a user and
        /// password were sent.
        /// </summary>
        internal static ProxyCredentials ToCredentials(WebpageProxySettings webpageProxy)
        {
            if (!webpageProxy.IsAuth)
            {
                return null;
            }

            return new ProxyCredentials(webpageProxy.User, webpageProxy.Pass);
        }

        /// <summary>
        /// An auto proxy is represented by null. Otherwise the server, port, protocol and optional
        /// credentials are wrapped in a ProxyConfig.
        /// </summary>
        internal static ProxyConfig ToModel(WebpageProxySettings webpageProxy)
        {
            if (webpageProxy.IsAuto)
            {
                return null;
            }

            var credentials = ToCredentials(webpageProxy);
            return new ProxyConfig(
                new RelativeUri(webpageProxy.Server),
                new Port(webpageProxy.Port),
                webpageProxy.Protocol,
                credentials);
        }
    }
}
