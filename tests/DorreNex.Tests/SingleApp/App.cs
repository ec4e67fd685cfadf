using System;
using System.IO;
using System.Security.Authentication;
using System.Threading.Tasks;
using DorreNex.Tests.DorreNex;
using Newtonsoft.Json.Linq;
using PelriVel;
using SingleAppClient;

namespace DorreNex.Tests.SingleApp
{
    /// <summary>
    /// The mobile app's side of a running DorreNexDevice: SingleAppClient's AppClient with the app's token.
    /// </summary>
    public static class App
    {
        /// <summary>
        /// The device is not activated, so the app's token is the MD5 of the device token.
        /// </summary>
        public static string Token(this DorreNexDevice device) => Token(Path.Combine(device.Folder, device.Config.DeviceTokenPath));

        public static string Token(string deviceTokenPath) =>
            Utilities.GetHexHash(Utilities.ComputeMd5Hash(File.ReadAllText(deviceTokenPath).Trim()));

        public static AppClient Client(this DorreNexDevice device, string token = null)
        {
            var settings = device.Config.AppServiceSettings;
            return new AppClient(settings.EndPoint.TrimEnd('/'), settings.DataUploadSettings.Address, settings.MediaServerPort, token ?? device.Token(),
                HttpClientWrapper.HttpClientManager.GetClient(null), TimeSpan.FromSeconds(30), SslProtocols.None);
        }

        /// <summary>
        /// Starts the device under this id, which the platform stand-in gives it as well.
        /// </summary>
        public static Task<DorreNexDevice> Start(string deviceId, Action<DorreNexLocalConfig> editLocalConfig = null) =>
            DorreNexDevice.Start(
                platform => File.WriteAllText(platform.PathOf("settings.json"), new JObject { ["deviceId"] = deviceId, ["commands"] = new JObject() }.ToString()),
                () => WriteLocalConfig(c =>
                {
                    c.DeviceId = deviceId;
                    editLocalConfig?.Invoke(c);
                }));

        /// <summary>
        /// The device's own state, written in its folder before it starts.
        /// </summary>
        public static void WriteLocalConfig(Action<DorreNexLocalConfig> edit)
        {
            var localConfig = new DorreNexLocalConfig();
            edit(localConfig);
            localConfig.SaveToFile("local-config.yaml");
        }

        /// <summary>
        /// The value of the first command with this code whose value passes the check.
        /// </summary>
        public static async Task<string> CoreGot(this DorreNexDevice device, CoreCmdCode code, Func<string, bool> isValue) =>
            (string)(await device.Core.WaitFor(code, isValue, 10))["value"];
    }
}
