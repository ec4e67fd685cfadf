using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace DorreNex.Tests.PlatformService
{
    /// <summary>
    /// The platform stand-in (stubs/PlatformServer) run on a free port of 127.0.0.1 over a data
    /// folder the test fills.
    /// </summary>
    public sealed class PlatformStandIn : IDisposable
    {
        private Process _process;

        public string DataFolder { get; }
        public string EndPoint { get; private set; }

        private PlatformStandIn(string dataFolder) => DataFolder = dataFolder;

        /// <summary>
        /// The default chunk size is 1048576 bytes, 1 MiB, and is passed on as --chunk-size.
        /// </summary>
        public static async Task<PlatformStandIn> Start(int chunkSize = 1048576)
        {
            var standIn = new PlatformStandIn(Directory.CreateTempSubdirectory("platform-data-").FullName);
            await standIn.Run(chunkSize);
            return standIn;
        }

        /// <summary>
        /// Parent folders are created, so a name may hold subfolders such as "media/m-fresh".
        /// </summary>
        public string PathOf(string name)
        {
            var path = Path.Combine(DataFolder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        private async Task Run(int chunkSize)
        {
            string dotnet = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath : "dotnet";
            // The server runs from the PlatformServer assembly the tests reference, under the same
            // dotnet host as the tests.
            var server = typeof(global::PlatformServer.Program).Assembly.Location;

            // A port found free may be taken again before the stand-in binds it; the stand-in then
            // exits, and another port is tried.
            for (int i = 0; ; i++)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();

                _process?.Dispose();
                _process = Process.Start(new ProcessStartInfo(dotnet)
                {
                    ArgumentList = { server, "--port", port.ToString(), "--data", DataFolder, "--chunk-size", chunkSize.ToString() },
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                });
                var listening = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _process.OutputDataReceived += (_, e) => listening.TrySetResult(e.Data != null && e.Data.StartsWith("Platform stand-in on"));
                _process.BeginOutputReadLine();
                EndPoint = $"http://127.0.0.1:{port}";

                // If no line arrives within 10 s, WaitAsync throws, and no other port is tried.
                if (await listening.Task.WaitAsync(TimeSpan.FromSeconds(10)))
                {
                    return;
                }
                // The failed process is awaited before the next port. After five attempts, i from
                // 0 to 4, the start gives up.
                _process.WaitForExit();
                if (i == 4)
                {
                    throw new InvalidOperationException("The platform stand-in did not start");
                }
            }
        }

        public void Stop()
        {
            if (_process != null && !_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }
        }

        public void Dispose()
        {
            Stop();
            _process?.Dispose();
            Directory.Delete(DataFolder, true);
        }
    }
}
