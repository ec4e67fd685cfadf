/*
 * Downloads the FPGA firmware package from the platform service into a configured folder and
 * installs it through the package installer. ReloadFpgaFirmware wraps DownloadAndInstallFirmware
 * in a retry loop guarded by a busy flag, so a second call made while one is running returns Error
 * at once. Download failures come back as results. Exceptions are logged to the core log and
 * rethrown, and the retry loop catches them.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Downloader;
using PelriVel.Platform;
using Newtonsoft.Json;

namespace DorreNex
{
    public class FirmwareDownloader
    {
        private bool _firmwareDownloading = false;

        public ICoreService CoreService { get; }
        public ILogManager LogManager { get; }
        public IPlatformService PlatformService { get; }
        public IPackageInstaller PackageInstaller { get; }
        public FirmwareDownloaderConfig Config { get; }

        public FirmwareDownloader(ICoreService coreService, ILogManager logManager,
            IPlatformService platformService, IPackageInstaller packageInstaller, FirmwareDownloaderConfig config)
        {
            // The download folder is created once, here, before any download writes firmware.deb
            // into it.
            Utilities.CreateDirectory(config.DownloadFolderPath);

            CoreService = coreService;
            LogManager = logManager;
            PlatformService = platformService;
            PackageInstaller = packageInstaller;
            Config = config;
        }

        public async Task<ResponseResult> ReloadFpgaFirmware()
        {
            if (_firmwareDownloading)
            {
                Logger.Debug("Skip FPGA firmware redownload because it's already running");
                return ResponseResult.Error;
            }

            try
            {
                _firmwareDownloading = true;
                var result = ResponseResult.Error;
                // ReloadMaxCount bounds the attempts: with 3, up to three downloads are tried,
                // with a ReloadDelay pause after each failure including the last; with 0 no
                // attempt is made and Error is returned.
                for (var i = 0; i < Config.ReloadMaxCount; i++)
                {
                    result = await DownloadAndInstallFirmware().ConfigureAwait(false);
                    if (result == ResponseResult.Ok)
                    {
                        return result;
                    }

                    await Task.Delay(Config.ReloadDelay).ConfigureAwait(false);
                }

                return result;

            }
            catch (Exception ex)
            {
                // An exception ends the retries at once instead of moving on to the next attempt.
                Logger.Warn(ex, "FPGA firmware download error");
                return ResponseResult.Error;
            }
            finally
            {
                // Cleared on every exit path, including success and exceptions, so later calls are
                // not blocked.
                _firmwareDownloading = false;
            }
        }

        public async Task<ResponseResult> DownloadAndInstallFirmware()
        {
            Logger.Debug("Download FPGA firmware");

            // Every attempt writes to the same file name, so a new download lands on the path of
            // the previous one.
            var path = Path.Combine(Config.DownloadFolderPath, "firmware.deb");

            try
            {
                var firmwareResponse = await PlatformService.GetFirmwarePackageInfo().ConfigureAwait(false);
                if (firmwareResponse.IsError)
                {
                    return ResponseResult.Error;
                }

                // The download handle is disposed once its result has been awaited, before
                // installation begins.
                using (var task = PlatformService.DownloadPackage(firmwareResponse.Value, path))
                {
                    var result = await task.ResultTask.ConfigureAwait(false);
                    Utilities.LogIfNeeded("Download FPGA firmware", result);
                    if (result.Result != ResponseResult.Ok)
                    {
                        Logger.Info($"Fimware download error: {result.RedownloadCount}");
                        return result.Result;
                    }
                }
            }
            catch (Exception ex)
            {
                var message = Utilities.GetCoreLogMessage(CoreCmdCode.DownloadFpgaFirmwareError, ex.Message);
                LogManager.Add(message);
                // Rethrown after logging, so callers that invoke this method directly still see
                // the exception.
                throw;
            }

            // Installation runs only after a successful download; any installer result other than
            // Ok maps to Error.
            var installResult = await PackageInstaller.Install(new [] { path }).ConfigureAwait(false);
            if (installResult == PackageInstallResult.Ok)
            {
                return ResponseResult.Ok;
            }

            return ResponseResult.Error;
        }
    }
}
