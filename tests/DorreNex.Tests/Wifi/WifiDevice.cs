using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading.Tasks;
using Nito.AsyncEx;
using PelriVel;
using Wifi;

namespace DorreNex.Tests.Wifi
{
    /// <summary>
    /// The Box's Wi-Fi manager over BoxWifiLinuxProvider, joined as CompositionRoot joins it.
    /// </summary>
    public sealed class WifiDevice
    {
        public Terminal Terminal { get; } = new Terminal();
        public WifiManagerConfig Config { get; }
        public WifiLinuxProviderBase Provider { get; }
        public WifiManager Manager { get; }

        /// <summary>
        /// BrowserPlayer gets WifiLinuxProvider, and every other device type gets
        /// BoxWifiLinuxProvider.
        /// </summary>
        private WifiDevice(DeviceType deviceType)
        {
            Config = new WifiManagerConfig
            {
                NetworkSaveInterval = TimeSpan.FromMinutes(1),
                WifiConnectTimeout = TimeSpan.FromSeconds(5),
                DeviceType = deviceType,
                PlatformUrl = "http://127.0.0.1:8900",
                ProxyFilePath = Path.Combine(PrivateView.StateFolder, "proxy.json")
            };
            var wpaClient = new WpaClient(Terminal);
            var interfaceInfoParser = new InterfaceInfoParser(Terminal, new FileSystem());
            Provider = deviceType == DeviceType.BrowserPlayer
                ? new WifiLinuxProvider(Terminal, wpaClient, interfaceInfoParser, new InterfaceNameParser(), Config)
                : new BoxWifiLinuxProvider(Terminal, wpaClient, interfaceInfoParser, new InterfaceNameParser(), Config);
            Manager = new WifiManager(Provider, new AsyncLock(), Config);
        }

        /// <summary>
        /// The constructor is private, so every instance comes from here with an initialized
        /// manager.
        /// </summary>
        public static async Task<WifiDevice> Start(DeviceType deviceType = DeviceType.Box)
        {
            var device = new WifiDevice(deviceType);
            await device.Manager.Initialize();
            return device;
        }
    }
}
