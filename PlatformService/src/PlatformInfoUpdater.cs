/*
 * Refreshes device activation data and platform settings from the platform service, but only while
 * the cached connection state is Ok. UpdatePlatformInfo runs activation first and settings second.
 * Each request is tried MaxRetryCount + 1 times, with RetryDelay after every failed attempt,
 * including the last. Results are written into the shared LocalConfigProvider.Config object, and
 * Save is called once if either step succeeded. UpdateAppToken and UpdatePinCode fill a missing
 * token or code, and they save on their own only when given saveConfig true. UpdatePlatformInfo
 * logs failures and returns false instead of throwing.
 */
using System;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Platform;
using PelriVel.Wifi;

namespace PlatformService
{
    public class PlatformInfoUpdater : IPlatformInfoUpdater
    {
        public IConnectionStateService ConnectionStateService { get; }
        public ICoreService CoreService { get; }
        public ILicenseManager LicenseManager { get; }
        public IPlatformService PlatformService { get; }
        public IDeviceInfoProvider DeviceInfoProvider { get; }
        public IPlatformSettingsParser PlatformSettingsParser { get; }
        public ILocalConfigProvider LocalConfigProvider { get; }
        public PlatformInfoUpdaterConfig Config { get; }

        public PlatformInfoUpdater(IConnectionStateService connectionStateService,
            ICoreService coreService,
            ILicenseManager licenseManager,
            IPlatformService platformService,
            IDeviceInfoProvider deviceInfoProvider,
            IPlatformSettingsParser platformSettingsParser,
            ILocalConfigProvider localConfigProvider,
            PlatformInfoUpdaterConfig config)
        {
            Config = config;
            CoreService = coreService;
            LicenseManager = licenseManager;
            PlatformService = platformService;
            DeviceInfoProvider = deviceInfoProvider;
            LocalConfigProvider = localConfigProvider;
            ConnectionStateService = connectionStateService;
            PlatformSettingsParser = platformSettingsParser;
        }

        public async Task<bool> UpdatePlatformInfo()
        {
            // The cached state is trusted without a fresh check. When it isn't Ok, nothing is
            // requested or saved.
            if (ConnectionStateService.CachedConnectionState != NetworkConnectionState.Ok)
            {
                Logger.Debug("Can't update platform info without internet connection");
                return false;
            }

            try
            {
                Logger.Info("Platform info update");

                // Settings are still fetched when activation fails, because both results are
                // awaited before either is inspected.
                var activationUpdateResult =
                    await UpdateActivationInfo().ConfigureAwait(false);

                var settingsUpdateResult = await UpdateSettingsInfo(saveConfig: false).ConfigureAwait(false);

                // One save covers both steps, since neither inner call saves. With activation true
                // and settings false, the config is saved but the method returns false.
                if (activationUpdateResult || settingsUpdateResult)
                    LocalConfigProvider.Save();

                return activationUpdateResult && settingsUpdateResult;
            }
            catch (Exception e)
            {
                // An exception from either step or from Save ends up here. Values already copied
                // into the in-memory config stay there but are not saved by this call.
                Logger.Warn("Platform info update error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends no request unless the device reports an Ok activation status. In that case it
        /// returns false.
        /// </summary>
        private async Task<bool> UpdateActivationInfo()
        {
            if (DeviceInfoProvider.GetActivationStatus() != DeviceActivationStatus.Ok)
                return false;

            var localConfig = LocalConfigProvider.Config;
            // A missing email is sent as an empty string rather than null.
            var email = localConfig.Email ?? "";

            PlatformActivationResult result = null;

            // With MaxRetryCount 2 there are up to three ActivateDevice calls. Each failure waits
            // RetryDelay, so a full failure costs three delays.
            for (var i = 0; i < Config.MaxRetryCount + 1; ++i)
            {
                var response = await PlatformService
                    .ActivateDevice(email)
                    .ConfigureAwait(false);

                if (response.IsOk)
                {
                    result = response.Value;
                    break;
                }

                await Task.Delay(Config.RetryDelay).ConfigureAwait(false);
            }

            if (result != null)
            {
                // The two values are copied only together. If either is empty, both stored values
                // are kept, and the checks below fetch whichever is still empty.
                if (!string.IsNullOrEmpty(result.AppToken)
                    && !string.IsNullOrEmpty(result.WebpageCode))
                {
                    localConfig.AppToken = result.AppToken;
                    localConfig.WebpageCode = result.WebpageCode;
                }
            }
            else
            {
                Logger.Info("Can't update app token and pin code");
                return false;
            }

            // The token is requested before the pin code. A failed token request returns false
            // without trying the pin code.
            if (string.IsNullOrEmpty(localConfig.AppToken))
            {
                var isOk = await UpdateAppToken(saveConfig: false).ConfigureAwait(false);

                if (!isOk)
                    return false;
            }

            if (string.IsNullOrEmpty(localConfig.WebpageCode))
            {
                var isOk = await UpdatePinCode(saveConfig: false).ConfigureAwait(false);

                if (!isOk)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Retries like activation and keeps the last failed response only for the log line. On
        /// success it stores the new token and returns immediately, skipping further attempts and
        /// delays.
        /// </summary>
        public async Task<bool> UpdateAppToken(bool saveConfig)
        {
            var localConfig = LocalConfigProvider.Config;
            HttpResponse errorResponse = null;

            for (var i = 0; i < Config.MaxRetryCount + 1; ++i)
            {
                var tokenResponse = await PlatformService.UpdateAppToken().ConfigureAwait(false);

                if (tokenResponse.IsOk)
                {
                    localConfig.AppToken = tokenResponse.Value;

                    if (saveConfig)
                        LocalConfigProvider.Save();

                    return true;
                }

                errorResponse = tokenResponse;
                await Task.Delay(Config.RetryDelay).ConfigureAwait(false);
            }

            if (errorResponse != null)
                Logger.Debug($"Can't update app token, error status: {errorResponse.Status}");

            return false;
        }

        /// <summary>
        /// Mirrors UpdateAppToken, but stores the result in WebpageCode.
        /// </summary>
        public async Task<bool> UpdatePinCode(bool saveConfig)
        {
            var localConfig = LocalConfigProvider.Config;
            HttpResponse errorResponse = null;

            for (var i = 0; i < Config.MaxRetryCount + 1; ++i)
            {
                var pinResponse = await PlatformService.UpdatePinCode().ConfigureAwait(false);

                if (pinResponse.IsOk)
                {
                    localConfig.WebpageCode = pinResponse.Value;

                    if (saveConfig)
                        LocalConfigProvider.Save();

                    return true;
                }

                errorResponse = pinResponse;
                await Task.Delay(Config.RetryDelay).ConfigureAwait(false);
            }

            if (errorResponse != null)
                Logger.Debug($"Can't update pin code, error status: {errorResponse.Status}");

            return false;
        }

        /// <summary>
        /// Fetches settings with the same retry rule and parses the first Ok body. It also keeps
        /// that response's Date value, which is needed as the time source for licenses.
        /// </summary>
        public async Task<bool> UpdateSettingsInfo(bool saveConfig)
        {
            var localConfig = LocalConfigProvider.Config;
            DeviceSettings settings = null;
            DateTimeOffset? httpDate = null;

            for (var i = 0; i < Config.MaxRetryCount + 1; ++i)
            {
                var settingsResponse = await PlatformService.GetSettings().ConfigureAwait(false);

                if (settingsResponse.IsOk)
                {
                    settings = PlatformSettingsParser.Parse(settingsResponse.Value);
                    httpDate = settingsResponse.Date;
                    break;
                }

                await Task.Delay(Config.RetryDelay).ConfigureAwait(false);
            }

            if (settings != null)
            {
                // Client id and device id are applied before the date check. A response without a
                // date therefore returns false but leaves these two values changed.
                CoreService.SetClientId(settings.ClientId);
                localConfig.DeviceId = settings.DeviceId;

                if (!httpDate.HasValue)
                {
                    Logger.Warn("Can't set licenses because httpTime is null");
                    return false;
                }

                // Licenses are set only after the client and device ids. The save below happens
                // only when saveConfig is true.
                await LicenseManager.SetLicenses(httpDate.Value,
                    settings.TimeLicense,
                    settings.SyncLicense,
                    settings.DemoLicense).ConfigureAwait(false);

                if (saveConfig)
                    LocalConfigProvider.Save();

                return true;
            }

            // Reached only when every attempt failed, because a successful parse always returns
            // from the branch above.
            Logger.Info("Can't update cliend id, device id and licences");
            return false;
        }
    }
}
