/*
 * Handles device control requests by passing them to injected services and turning the outcomes
 * into HTTP status codes or result objects. It covers screen rotation, the diagnostic screen,
 * device activation and saving or removing Wi‑Fi networks. Recent rotation clicks sit in a
 * time-windowed queue, and the queue's length against a threshold computed once from config picks
 * the fast or slow rotation speed. Activation keeps its outcome in LastActivationResponse, which
 * each new activation clears first, so callers can read the result after the call returns.
 */
using PelriVel;
using PelriVel.Box;
using PelriVel.Wifi;
using PelriVel.Webpage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace BaseRequestController
{
    public class BaseRequestController: IBaseRequestController
    {
        public ICoreService CoreService { get; }

        public IMediaPlayer MediaPlayer { get; }

        public IWallManager WallManager { get; }

        public IWifiManager WifiManager { get; }

        public IMessageManager MessageManager { get; }

        public IDeviceActivator DeviceActivator { get; }

        public IDeviceInfoProvider DeviceInfoProvider { get; }

        /// <summary>
        /// Null before any activation and while ActivateDevice runs. Afterwards it holds either the
        /// activator's response or an InternalServerError response built from a caught exception.
        /// </summary>
        public ActivationResponse LastActivationResponse { get; private set; }

        public bool IsDiagnosticScreenActive => MediaPlayer.IsDiagnosticScreenActive;

        /// <summary>
        /// The count of queued same-direction clicks that must be exceeded to use the fast speed.
        /// It is fixed at construction.
        /// </summary>
        private int QueueFastRotationClickCount { get; }

        /// <summary>
        /// Holds the signs of recent rotation clicks. A direction change clears it before the new
        /// sign is added, so after each RotateScreen call all its entries share one sign.
        /// </summary>
        private TimeQueue.ITimeQueue<int> RotateClickQueue { get; }
        private readonly BaseRequestControllerConfig _config;

        public bool IsCoreConnected => CoreService.IsCoreConnected;

        public BaseRequestController(ICoreService coreService, IMediaPlayer mediaPlayer, IDeviceActivator deviceActivator, 
                                     IWallManager wallManager, IWifiManager wifiManager,  IMessageManager messageManager, 
                                     IDeviceInfoProvider deviceInfoProvider, BaseRequestControllerConfig config)
        {
            CoreService = coreService;
            MediaPlayer = mediaPlayer;
            WallManager = wallManager;
            WifiManager = wifiManager;
            MessageManager = messageManager;
            DeviceActivator = deviceActivator;
            DeviceInfoProvider = deviceInfoProvider;
            _config = config;
            // The same configured span feeds the queue window here and the threshold calculation,
            // so both describe one time window.
            var queueTimeSpan = TimeSpan.FromMilliseconds(config.RotateClickQueueTimeSpanMs);
            RotateClickQueue = new TimeQueue.TimeQueue<int>(queueTimeSpan);
            // Must run after _config is assigned, because CalculateFastRotationClickCount reads
            // it.
            QueueFastRotationClickCount = CalculateFastRotationClickCount();
        }

        /// <summary>
        /// Вычисляет, сколько нажатий в очереди должно быть, чтобы переключиться на &quot;быструю&quot; скорость вращения
        /// </summary>
        private int CalculateFastRotationClickCount()
        {
            int bpm = _config.ScreenFastRotationBpm;
            int spanMs = _config.RotateClickQueueTimeSpanMs;

            // Gives the number of clicks at the fast rate that fit in the queue window. For
            // example, 120 bpm over 1000 ms gives 120*1000*0.001/60 = 2. With the config ranges
            // the integer product is at most 500*10000 = 5,000,000, so it fits in int.
            double result = bpm * spanMs * 0.001 / 60;

            // Math.Round rounds a midpoint to the even number by default, so 150 bpm over 1000 ms
            // gives 2.5, which becomes 2. Very low rates can round to 0.
            return (int)Math.Round(result);
        }

        public HttpStatusCode RotateScreen(int angleSign, IEnumerable<string>? deviceSerialNumbers = null)
        {
            var deviceCodeList = WallManager.ProcessDeviceList(deviceSerialNumbers);
            // The sign is computed, and the queue changed, before the core call. The method
            // returns OK whatever happens.
            CoreService.RotateScreen(GetRotationSign(), deviceCodeList?.CoreDeviceList);
            return HttpStatusCode.OK;

            int GetRotationSign()
            {
                // Refreshes the queue against its time window before its contents are read.
                RotateClickQueue.Update();

                var anyOppositeRotationSign = RotateClickQueue.Any(e => e != angleSign);
                if (anyOppositeRotationSign)
                {
                    // Restarts the count with this click alone, so clicks in the opposite
                    // direction never count toward the fast speed.
                    RotateClickQueue.Clear();
                    RotateClickQueue.Add(angleSign);
                    return angleSign;
                }
                else
                {
                    RotateClickQueue.Add(angleSign);
                    // With a threshold of 2, the first and second clicks in one direction use the
                    // slow speed and the third (count 3 > 2) uses the fast speed. With a threshold
                    // of 0, every click is fast.
                    var queueIsMoreThenFast = RotateClickQueue.Count > QueueFastRotationClickCount;
                    return queueIsMoreThenFast ? angleSign * _config.ScreenFastRotationSpeed : 
                                                 angleSign * _config.ScreenSlowRotationSpeed;
                }
            }
        }

        public async Task<HttpStatusCode> SetDiagnosticScreenActive(bool isActive, IEnumerable<string> deviceSerialNumbers = null)
        {
            var result = await MediaPlayer.ToggleDiagnosticScreen(isActive, deviceSerialNumbers).ConfigureAwait(false);
            // Any result other than Ok becomes a 500.
            if (result == CoreCmdResult.Ok)
            {
                return HttpStatusCode.OK;
            }
            return HttpStatusCode.InternalServerError;
        }

        public void ClearLastActivationResponse()
            => LastActivationResponse = null;

        public async Task<ActivationResponse> ActivateDevice(string email)
        {
            // Clearing first means LastActivationResponse reads null while this activation is in
            // progress, not a stale result.
            ClearLastActivationResponse();
            // Задержка нужна для того, чтобы функция не вернула результат длиннее 1 минуты,
            // т.к. после 1 минуты приходит 'Bad Gateway'
            await Task.Delay(400)
                .ConfigureAwait(false);
            try
            {
                var timeout = TimeSpan.FromMinutes(1);
                var result = await DeviceActivator.ActivateDevice(email, timeout).ConfigureAwait(false);
                LastActivationResponse = result;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex);
                // The ?? guard ensures the stored message is never null.
                LastActivationResponse = new ActivationResponse(ActivationResult.InternalServerError, 
                                                                ex.Message ?? "");
            }
            return LastActivationResponse;
        }

        public bool IsChildDiagnosticScreenActive(string deviceSerialNumber)
        {
            return MediaPlayer.IsChildDiagnosticScreenActive(deviceSerialNumber);
        }

        public AddNetworkResult AddNetwork(string ssid, WifiSecurityType security, string password, bool hidden, EapMethodOptions eapOptions = null)
        {
            // The checks run in order and the first one that fails returns. Error texts come from
            // MessageManager through GetMessage.
            try
            {
                if (string.IsNullOrEmpty(ssid))
                {
                    return AddNetworkResult.Error(GetMessage(AddNetworkStatus.EmptyName));
                }
                // The limit is 32 characters. Because non-ASCII characters are rejected next, this
                // equals the 32-byte SSID limit of IEEE 802.11.
                if (ssid.Length > 32)
                {
                    return AddNetworkResult.Error(GetMessage(AddNetworkStatus.TooLongName));
                }
                // Rejects any character above 127, that is, anything outside ASCII, such as
                // Cyrillic letters.
                bool nameHasNotOnlyLatin = ssid.Any(c => c > 127);
                if (nameHasNotOnlyLatin)
                {
                    return AddNetworkResult.Error(GetMessage(AddNetworkStatus.IncorrectName));
                }
                // The password is checked for every type except None, including Eap. So an Eap
                // network with an empty password gets EmptyPassword before its eapOptions are
                // checked.
                if (security != WifiSecurityType.None)
                {
                    if (string.IsNullOrEmpty(password))
                    {
                        return AddNetworkResult.Error(GetMessage(AddNetworkStatus.EmptyPassword));
                    }
                    else if (security == WifiSecurityType.Wpa2 &&
                             !Wpa2NetworkConfig.IsCorrectPassword(password))
                    {
                        return AddNetworkResult.Error(GetMessage(AddNetworkStatus.TooShortWpa2Password));
                    }
                    else if (security == WifiSecurityType.Wep &&
                             !WepNetworkConfig.IsCorrectPassword(password))
                    {
                        return AddNetworkResult.Error(GetMessage(AddNetworkStatus.IncorrectWepPassword));
                    }
                }
                if (security == WifiSecurityType.Eap && eapOptions == null)
                {
                    return AddNetworkResult.Error(GetMessage(AddNetworkStatus.IncorrectEapSettings));
                }
                // Looked up before adding, because after AddNetwork the network would always be
                // found. A new network gets the AddNetwork message, and re-adding an existing one
                // gets UpdateNetwork.
                var shouldSendMessageSuccessAdd = WifiManager.GetSavedNetwork(ssid) == null;
                var newNetwork = NetworkConfig.Create(ssid, password, security, hidden, eapOptions);
                WifiManager.AddNetwork(newNetwork);
                if (shouldSendMessageSuccessAdd)
                {
                    return AddNetworkResult.Success(GetMessage(AddNetworkStatus.AddNetwork), ssid);
                }
                return AddNetworkResult.Success(GetMessage(AddNetworkStatus.UpdateNetwork), ssid);
            }
            catch (Exception ex)
            {
                // Exceptions from the lookup, NetworkConfig.Create or WifiManager.AddNetwork end
                // up here. The returned text is built directly and not taken from MessageManager.
                var errorMessage = $"Add Wi-Fi network error: {ex.GetMessage()}";
                Logger.Error(errorMessage);
                return AddNetworkResult.Error(errorMessage);
            }

            // Messages are looked up by the enum's type name together with the status value.
            string GetMessage(AddNetworkStatus status) => MessageManager.GetMessage(nameof(AddNetworkStatus), status);
        }

        public HttpStatusCode RemoveNetwork(string networkName)
        {
            // Looks up the network by its name. If no network is saved under that name, nothing is
            // removed and BadRequest is returned.
            var savedNetwork = WifiManager.GetSavedNetwork(networkName);
            if (savedNetwork != null)
            {
                WifiManager.RemoveNetwork(savedNetwork);
                return HttpStatusCode.OK;
            }
            return HttpStatusCode.BadRequest;
        }
    }
}
