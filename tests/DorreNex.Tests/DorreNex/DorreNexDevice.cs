using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DorreNex.Tests.CoreService;
using DorreNex.Tests.PlatformService;
using PelriVel;

namespace DorreNex.Tests.DorreNex
{
    /// <summary>
    /// DorreNexApp as Program.Main starts it, on DorreNexApp's shipped files copied to a scratch folder that
    /// becomes the working folder, with the platform stand-in as its platform and the test playing
    /// its core. It reaches the Wi-Fi tools, so it runs inside the private view (Wifi/PrivateView).
    /// </summary>
    public sealed class DorreNexDevice : IDisposable
    {
        public string Folder { get; private set; }
        public DorreNexConfig Config { get; private set; }
        public global::DorreNex.DorreNex Program { get; private set; }
        public CorePeer Core { get; private set; }
        public PlatformStandIn Platform { get; private set; }

        /// <summary>
        /// Repository root, found from this file.
        /// </summary>
        public static string Source([CallerFilePath] string sourceFile = null)
        {
            var source = Path.GetDirectoryName(sourceFile);
            while (!Directory.Exists(Path.Combine(source, "DorreNexApp")))
            {
                source = Path.GetDirectoryName(source);
            }

            return source;
        }

        /// <summary>
        /// Copies a folder's files with their subfolders.
        /// </summary>
        public static void CopyFolder(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>
        /// Fills the platform, edits the config text and fills the folder (given as the working
        /// folder) before the program is built, then builds, initializes and starts it; startCore,
        /// if given, starts the core in the test's place once the program is built.
        /// </summary>
        public static async Task<DorreNexDevice> Start(Action<PlatformStandIn> preparePlatform = null, Action prepareFolder = null,
            Func<string, string> editConfig = null, Action<DorreNexDevice> startCore = null)
        {
            var device = new DorreNexDevice { Folder = Directory.CreateTempSubdirectory("dorrenex-").FullName };
            var source = Source();
            foreach (var file in new[] { "config-linux.yaml", "messages.yaml", "device-token", "serial-number", "upload-server.crt", "masterbox-firmware-settings.json" })
            {
                File.Copy(Path.Combine(source, "DorreNexApp", file), Path.Combine(device.Folder, file));
            }

            CopyFolder(Path.Combine(source, "SettingsWebServer", "www"), Path.Combine(device.Folder, "www"));
            device.Platform = await PlatformStandIn.Start();
            try
            {
                await device.Run(preparePlatform, prepareFolder, editConfig, startCore);
            }
            catch
            {
                device.Dispose();
                throw;
            }

            return device;
        }

        private async Task Run(Action<PlatformStandIn> preparePlatform, Action prepareFolder, Func<string, string> editConfig, Action<DorreNexDevice> startCore)
        {
            preparePlatform?.Invoke(Platform);
            var configPath = Path.Combine(Folder, "config-linux.yaml");
            var config = File.ReadAllText(configPath).Replace("http://127.0.0.1:8900", Platform.EndPoint);
            File.WriteAllText(configPath, editConfig == null ? config : editConfig(config));

            // The program's paths are relative to its folder, as Program.Main sets it.
            Directory.SetCurrentDirectory(Folder);
            prepareFolder?.Invoke();
            Logger.MessageLogger = new NLogLogger();
            Config = DorreNexConfig.LoadFromFile("config-linux.yaml");
            Config.ApplyDistroConfig(DistroConfig.LoadFromFile(Config.DistroConfigPath));
            Config.ApplyCacheFolderPath();
            Program = new global::DorreNex.DorreNex(Config);
            Task initialize = Program.Initialize();
            if (startCore == null)
            {
                await ConnectCore();
            }
            else
            {
                startCore(this);
            }

            await initialize.WaitAsync(TimeSpan.FromMinutes(2));
            await Program.Start().WaitAsync(TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// Waits until the condition holds, at most the given seconds.
        /// </summary>
        public static async Task<bool> Until(Func<bool> condition, int seconds = 30)
        {
            for (int i = 0; i < seconds * 20 && !condition(); i++)
            {
                await Task.Delay(50);
            }

            return condition();
        }

        private async Task ConnectCore()
        {
            Core = new CorePeer();
            // What the core answers while the services come up: no licence, not activated.
            Core.Replies[(int)CoreCmdCode.GetScreenAngle] = "0";
            Core.Replies[(int)CoreCmdCode.SendPlayerCommand] = "150";
            Core.Replies[(int)CoreCmdCode.GetLicenseDemoEnd] = "0";
            Core.Replies[(int)CoreCmdCode.GetLicenseTimeEnd] = "0";
            Core.Replies[(int)CoreCmdCode.GetLicenseSyncEnd] = "0";
            Core.Replies[(int)CoreCmdCode.GetOperationMode] = ((int)DeviceMode.Crm).ToString();
            Core.Replies[(int)CoreCmdCode.GetActivation] = "false";
            Core.Replies[(int)CoreCmdCode.GetBrightness] = "100";
            Core.Replies[(int)CoreCmdCode.GetTimeZone] = "UTC";
            Core.Replies[(int)CoreCmdCode.GetWallStatus] = "{\"Name\":\"box\",\"Width\":1,\"Height\":1,\"DeviceStatus\":[]}";
            await Core.ConnectWhenListening(Config.CoreServerSettings.Port);
        }

        public void Dispose()
        {
            // The program is not disposed: its web server's listener fails to close twice on Linux,
            // and the test's process ends with it.
            Core?.Dispose();
            Platform?.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
                // The program may still be writing there; the folder is scratch all the same.
            }
        }
    }
}
