/*
 * Remembers the Wi-Fi SSID and time of the latest successful platform response, and keeps them as
 * JSON in the file "lastPlatformRequest" relative to the working directory. OnStart loads the file
 * into LastSuccessfulRequest. Each run builds a record from the response provider's time and the
 * current network, and writes it only when it differs from the stored one. Read and write failures
 * are logged at Debug and otherwise ignored.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Platform;
using PelriVel.Services;
using PelriVel.Wifi;
using Newtonsoft.Json;

namespace DorreNex
{
    public class PlatformRequestInfoService : Service
    {
        public const string LastPlatformRequestInfoFilename = "lastPlatformRequest";

        public IWifiManager WifiManager { get; }
        public IResponseInfoProvider PlatformResponseInfoProvider { get; }
        
        public PlatformRequestInfo LastSuccessfulRequest { get; private set; }

        public PlatformRequestInfoService(IWifiManager wifiManager, IResponseInfoProvider platformResponseInfoProvider, 
            TimeSpan lastRequestUpdateInterval)
            : base("PlatformRequestInfoService", lastRequestUpdateInterval)
        {
            WifiManager = wifiManager;
            PlatformResponseInfoProvider = platformResponseInfoProvider;
        }

        protected override Task OnStart()
        {
            ReadLastPlatformRequestInfo();
            return Task.CompletedTask;
        }

        protected override Task RunMethod()
        {
            var time = PlatformResponseInfoProvider.LastSuccessfulResponseTime;
            // With no current network the SSID is an empty string rather than null.
            var ssid = WifiManager.GetCurrentNetwork()?.Ssid ?? "";
            var requestInfo = new PlatformRequestInfo(ssid, time);
            UpdateLastPlatformRequestInfo(requestInfo);
            return Task.CompletedTask;
        }

        private void ReadLastPlatformRequestInfo()
        {
            if (!File.Exists(LastPlatformRequestInfoFilename))
            {
                return;
            }

            try
            {
                var json = File.ReadAllText(LastPlatformRequestInfoFilename);
                // A missing file leaves LastSuccessfulRequest null. A malformed one is logged and
                // leaves it unchanged.
                LastSuccessfulRequest = JsonConvert.DeserializeObject<PlatformRequestInfo>(json);
            }
            catch (Exception e)
            {
                Logger.Debug(e, "Last used network file read error");
            }
        }

        private void UpdateLastPlatformRequestInfo(PlatformRequestInfo newValue)
        {
            if (newValue.NetworkSsid == null || newValue.Time == null)
            {
                return;
            }

            // An unchanged record skips the write, so the file is not rewritten on every run.
            if (newValue.Equals(LastSuccessfulRequest))
            {
                return;
            }

            try
            {
                // The in-memory value is updated before serializing. If the save fails, the same
                // record is not written again until it changes.
                LastSuccessfulRequest = newValue;
                var json = JsonConvert.SerializeObject(LastSuccessfulRequest);
                Utilities.Save(LastPlatformRequestInfoFilename, json);
            }
            catch (Exception e)
            {
                Logger.Debug(e, "Last used network file save error");
            }
        }
    }
}
