/*
 * Runs the service as a console host. It moves the working directory to the executable's folder so
 * the relative config and log-config names resolve there, and switches logging to NLog when that
 * folder holds its config file. It then loads the platform's config file and the distro config
 * that file points to, merges them, and logs the version and key settings. Finally it initializes
 * and starts the service, then blocks forever; a config load error logs the exception chain and
 * exits without starting.
 */
using DorreNex;
using PelriVel;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace DorreNexApp
{
    internal class Program
    {
        private const string LinuxConfigPath = "config-linux.yaml";
        private const string WindowsConfigPath = "config-windows.yaml";
        private const string ConfigFilename = "NLog.config";
        private static string GetConfigPath()
        {
            // Win32NT selects the Windows file; every other platform value gets the Linux file.
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? WindowsConfigPath : LinuxConfigPath;
        }




        private static async Task Main(string[] _)
        {
            var assembly = Assembly.GetAssembly(typeof(Program));
            string fullPath = assembly.Location;
            string dirPath = Path.GetDirectoryName(fullPath);
            // Must come before the File.Exists check and the config loads, which use bare relative
            // names.
            Directory.SetCurrentDirectory(dirPath);

            if (File.Exists(ConfigFilename))
            {
                Logger.MessageLogger = new NLogLogger();
            }

            DorreNexConfig config;
            DistroConfig distroConfig;
            try
            {
                config = DorreNexConfig.LoadFromFile(GetConfigPath());
                distroConfig = DistroConfig.LoadFromFile(config.DistroConfigPath);
            }
            catch (Exception e)
            {
                Logger.Error("Config load error: " + e.Message);
                var inner = e.InnerException;
                // Logs one line per nested InnerException level down the whole chain.
                while (inner != null)
                {
                    Logger.Error("Inner error: " + inner.Message);
                    inner = inner.InnerException;
                }

                return;
            }
            config.ApplyDistroConfig(distroConfig);
            config.ApplyCacheFolderPath();
            var versionMessage = "DorreNex version " + GetVersion();
            // Prints an underline of underscores as long as the message, e.g. 25 underscores for a
            // 25-character message.
            Logger.Info(new string('_', versionMessage.Length));
            Logger.Info(versionMessage);
            Logger.Info($"Platform endpoint is " + config.PlatformServiceSettings.EndPoint);
            Logger.Info($"Device type is {config.DeviceType}");
            using (var service = new DorreNex.DorreNex(config))
            {
                await service.Initialize().ConfigureAwait(false);
                await service.Start().ConfigureAwait(false);
                // The infinite delay keeps the process alive, so the using block's Dispose is not
                // reached in normal running.
                await Task.Delay(Timeout.Infinite).ConfigureAwait(false);
            }
        }

        private static string GetVersion()
        {
            try
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                AssemblyFileVersionAttribute attribute = entryAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
                return attribute.Version;
            }
            catch (Exception e)
            {
                Logger.Warn("Can't get assembly version: " + PelriVel.Utilities.GetMessage(e));
                // An empty result lets startup go on; the banner then reads "DorreNex version "
                // with nothing after it.
                return "";
            }
        }
    }
}
