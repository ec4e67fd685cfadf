using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Nito.AsyncEx;
using PelriVel.Platform;
using PelriVel.Webpage;
using PelriVel.Wifi;
using Wifi;
using Xunit;

namespace DorreNex.Tests.BaseRequestController
{
    public class AddNetworkTests
    {
        [Fact]
        public async Task AddNetworkRefusesShortWpa2PasswordAndAcceptsGoodOne()
        {
            // The desktop provider keeps its networks in a file in the working folder.
            File.Delete(WifiWindowsProvider.ConfigPath);
            var wifiConfig = new WifiManagerConfig { PlatformUrl = "http://127.0.0.1", NetworkSaveInterval = TimeSpan.FromMinutes(1) };
            var wifiManager = new WifiManager(new WifiWindowsProvider(wifiConfig), new AsyncLock(), wifiConfig);
            await wifiManager.Initialize();
            var messageManager = new MessageManager();
            // The texts are set by reflection so that the test needs no message files. The keys
            // are the enum's type name and its member name, which is where the controller looks up
            // its answers.
            typeof(MessageManager).GetProperty(nameof(MessageManager.Messages)).SetValue(messageManager,
                new Dictionary<string, Dictionary<string, string>>
                {
                    [nameof(AddNetworkStatus)] = new Dictionary<string, string>
                    {
                        [nameof(AddNetworkStatus.TooShortWpa2Password)] = "Password is too short",
                        [nameof(AddNetworkStatus.AddNetwork)] = "Network added",
                    }
                });
            // AddNetwork uses only the wifi manager, the message manager and the config; every
            // other dependency is null.
            var controller = new global::BaseRequestController.BaseRequestController(null, null, null, null,
                wifiManager, messageManager, null, new global::BaseRequestController.BaseRequestControllerConfig(1000, 240, 5, 20));

            try
            {
                // "short" has 5 characters, fewer than the 8 that WPA2 needs for a passphrase.
                // "long enough" has 11.
                var refused = controller.AddNetwork("Office", WifiSecurityType.Wpa2, "short", false);
                Assert.False(refused.IsOk);
                Assert.Equal("Password is too short", refused.Message);
                // A refused network must not be saved.
                Assert.Null(wifiManager.GetSavedNetwork("Office"));

                var accepted = controller.AddNetwork("Office", WifiSecurityType.Wpa2, "long enough", false);
                Assert.True(accepted.IsOk);
                Assert.Equal("Network added", accepted.Message);
                Assert.Equal("Office", accepted.Ssid);
                Assert.Equal("long enough", wifiManager.GetSavedNetwork("Office").Password);
                // The accepted network is written to the provider's file as a psk="..." entry.
                Assert.Contains("psk=\"long enough\"", File.ReadAllText(WifiWindowsProvider.ConfigPath));
            }
            finally
            {
                File.Delete(WifiWindowsProvider.ConfigPath);
            }
        }
    }
}
