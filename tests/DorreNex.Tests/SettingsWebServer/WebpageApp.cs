using System;
using System.IO;
using System.Threading.Tasks;
using DorreNex.Tests.CoreService;
using DorreNex.Tests.DorreNex;
using DorreNex.Tests.Wifi;
using PelriVel;
using PelriVel.Webpage;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorreNex.Tests.SettingsWebServer
{
    /// <summary>
    /// DorreNexApp as its Program starts it: its shipped files (config, messages, token, serial
    /// number and the web root) in a scratch folder, the config loaded from there and DorreNex built
    /// and started, with the test playing the core on the configured port. Runs inside the private
    /// view (see PrivateView), so the fixed ports and the Wi-Fi system paths are the view's own.
    /// </summary>
    public sealed class WebpageApp : IDisposable
    {
        private static readonly string[] ShippedFiles =
            { "config-linux.yaml", "messages.yaml", "device-token", "serial-number", "local-config.yaml", "upload-server.crt" };

        public const string FirmwareJson = "{\"label\":\"DT\",\"brightness\":[{\"value\":80,\"r\":8,\"g\":8,\"b\":8},{\"value\":50,\"r\":5,\"g\":5,\"b\":5}],\"rpm\":[650,750]}";

        public DorreNexConfig Config { get; }
        public CorePeer Core { get; } = new CorePeer();
        public global::DorreNex.DorreNex App { get; private set; }

        /// <summary>
        /// The default PIN: the last four characters of the shipped serial number.
        /// </summary>
        public string Pin => File.ReadAllText("serial-number").Trim()[^4..];

        public PageClient Client() => new PageClient(Config.WebpageSettings.Uri);

        /// <summary>
        /// A page that has started its encrypted session and logged in with the PIN.
        /// </summary>
        public async Task<PageClient> LoggedInPage()
        {
            var page = Client();
            await page.StartSession();
            Assert.NotNull((await page.Login(Pin)).Json["redirectUrl"]);
            return page;
        }

        /// <summary>
        /// The first message the core got that has the code and whose value starts so.
        /// </summary>
        public Task<JObject> CoreGot(CoreCmdCode code, string valueStart = "") =>
            Core.WaitFor(code, value => (value ?? "").StartsWith(valueStart, StringComparison.Ordinal));

        private WebpageApp(DorreNexConfig config) => Config = config;

        /// <summary>
        /// The core answers every command with OK and the start-up queries with the values a core
        /// gives; OK is no licence end time, so the licences stay expired.
        /// </summary>
        public static async Task<WebpageApp> Start(bool isActivated, Action<DorreNexConfig> configure = null)
        {
            // In the view's scratch folder, which goes when the view does.
            var folder = Directory.CreateDirectory(Path.Combine(PrivateView.StateFolder, "..", "app")).FullName;
            foreach (var file in ShippedFiles)
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
            }
            DorreNexDevice.CopyFolder(Path.Combine(AppContext.BaseDirectory, "www"), Path.Combine(folder, "www"));
            Directory.SetCurrentDirectory(folder);

            var config = DorreNexConfig.LoadFromFile("config-linux.yaml");
            // A Box reads its firmware settings (brightness levels, motor speeds) from this device file.
            File.WriteAllText(config.MasterboxFirmwareSettingsPath, FirmwareJson);
            config.ApplyDistroConfig(DistroConfig.LoadFromFile(config.DistroConfigPath));
            config.ApplyCacheFolderPath();
            config.CoreServerSettings.RequestTimeout = TimeSpan.FromSeconds(2);
            config.WebpageSettings.LoginTimeoutProviderSettings = new LoginTimeoutProviderConfig(3, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(1));
            configure?.Invoke(config);

            var app = new WebpageApp(config);
            foreach (CoreCmdCode code in Enum.GetValues(typeof(CoreCmdCode)))
            {
                app.Core.Replies[(int)code] = "OK";
            }
            app.Core.Replies[(int)CoreCmdCode.GetScreenAngle] = "0";
            app.Core.Replies[(int)CoreCmdCode.GetActivation] = isActivated ? "true" : "false";
            app.Core.Replies[(int)CoreCmdCode.GetBrightness] = "80";
            app.Core.Replies[(int)CoreCmdCode.GetOperationMode] = "0";
            app.Core.Replies[(int)CoreCmdCode.GetTemperature] = "41";
            app.Core.Replies[(int)CoreCmdCode.SyncTime] = "OK;2026-01-02 03:04:05";

            app.App = new global::DorreNex.DorreNex(config);
            Task initialize = app.App.Initialize();
            await app.Core.ConnectWhenListening(config.CoreServerSettings.Port);
            await initialize.WaitAsync(TimeSpan.FromSeconds(60));
            await app.App.Start();
            return app;
        }

        public void Dispose()
        {
            Core.Dispose();
            App?.Dispose();
        }
    }
}
