using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DorreNex.Tests.DorreNex
{
    public class ProgramTests
    {
        [Fact]
        public void ConfigThatFailsToLoadStopsTheStartWithItsErrorLogged()
        {
            // The program reads its files from its own folder: a copy of this one, with a config
            // whose log sending interval is out of range.
            var folder = Directory.CreateTempSubdirectory("dorrenex-app-").FullName;
            // Copies the test output folder, so the program finds its assemblies and config next
            // to it and the shared copy of config-linux.yaml stays unchanged.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }

            var config = Path.Combine(folder, "config-linux.yaml");
            // Replace changes nothing unless the exact line is present. If config-linux.yaml stops
            // holding that text, the config loads and the expected error never appears.
            File.WriteAllText(config, File.ReadAllText(config).Replace("LogStorageSendInterval: \"00:01:00\"", "LogStorageSendInterval: \"02:00:00\""));
            // When the tests already run under the dotnet host, that same host is reused.
            // Otherwise "dotnet" is looked up on PATH.
            string dotnet = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath : "dotnet";
            using var program = Process.Start(new ProcessStartInfo(dotnet, Path.Combine(folder, "DorreNexApp.dll"))
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // Output is read before waiting for exit, so a full stdout pipe cannot block the
            // program.
            var output = program.StandardOutput.ReadToEndAsync();

            Assert.True(program.WaitForExit(TimeSpan.FromMinutes(1)));
            Assert.Contains("Config load error: Invalid config-linux.yaml", output.Result);
            Assert.Contains("LogStorageSendInterval", output.Result);
            Directory.Delete(folder, true);
        }
    }
}
