using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using DorreNex.Tests.DorreNex;
using Xunit;

namespace DorreNex.Tests.Wifi
{
    /// <summary>
    /// The Wi-Fi code writes fixed system paths and runs wpa_cli, systemctl and networkctl, so its
    /// tests run inside the private view of stubs/private-view.sh (as root, with stand-in links
    /// eth0 and wlan0): a test started outside runs itself again in there.
    /// </summary>
    public static class PrivateView
    {
        public static bool IsInside => Environment.GetEnvironmentVariable("PRIVATE_VIEW") == "1";

        /// <summary>
        /// The stand-in tools' state folder in the view.
        /// </summary>
        public static string StateFolder => Environment.GetEnvironmentVariable("STUB_STATE_DIR");

        /// <summary>
        /// Outside the view: runs the calling test in a new view, asserts that it passed there and
        /// returns true. Inside: returns false, and the test goes on.
        /// </summary>
        public static bool RunTestInside(Type testClass, [CallerMemberName] string test = null)
        {
            if (IsInside)
            {
                return false;
            }

            var folder = DorreNexDevice.Source();
            var scratch = Directory.CreateTempSubdirectory("private-view-").FullName;
            string dotnet = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath : "dotnet";
            var output = new StringBuilder();
            try
            {
                using var process = new Process
                {
                    StartInfo = new ProcessStartInfo(Path.Combine(folder, "stubs", "private-view.sh"))
                    {
                        ArgumentList = { "--net", scratch, dotnet, "test", testClass.Assembly.Location, "--filter", $"FullyQualifiedName={testClass.FullName}.{test}" },
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false
                    }
                };
                process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                if (!process.WaitForExit(TimeSpan.FromMinutes(5)))
                {
                    process.Kill(true);
                }
                process.WaitForExit();

                lock (output)
                {
                    Assert.True(process.ExitCode == 0 && Regex.IsMatch(output.ToString(), @"Passed:\s+1\b"), output.ToString());
                }
            }
            finally
            {
                Directory.Delete(scratch, true);
            }

            return true;
        }
    }
}
