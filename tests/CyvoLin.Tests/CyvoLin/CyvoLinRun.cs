using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyvoLin.Tests
{
    /// <summary>
    /// One run of CyvoLin's MainClass for the whole test run (its state is static): on a scratch
    /// copy of CyvoLin/settings with a one-second clip (and a text file) in media/ and as the loading notice in
    /// logo/, with the test as the CRM service (PortServis) and as the player (cmdComands, whose
    /// start command here only records that it ran), both on 127.0.0.1 ports chosen free.
    /// CyvoLin runs system tools (systemctl, df into /dev/shm), so outside the private view of
    /// stubs/private-view.sh this run only runs its tests once more in a view (as root, with its
    /// own network) on the same folder, and each of them then asks for its result there.
    /// </summary>
    public sealed class CyvoLinRun : IDisposable
    {
        public static readonly bool InView = Environment.GetEnvironmentVariable("PRIVATE_VIEW") == "1";
        private static readonly string viewFolder = Environment.GetEnvironmentVariable("CYVOLIN_RUN_FOLDER");
        public readonly string Folder = viewFolder ?? Path.Combine(Path.GetTempPath(), "cyvolin-test-" + Guid.NewGuid().ToString("N"));
        public readonly Type MainClass = typeof(Setting).Assembly.GetType("CyvoLin.MainClass");
        public readonly BlockingCollection<string> PlayerCommands = new BlockingCollection<string>();
        public readonly BlockingCollection<TcpClient> PlayerConnections = new BlockingCollection<TcpClient>();
        private readonly BlockingCollection<JObject> crmMessages = new BlockingCollection<JObject>();
        private readonly TcpListener crm = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpListener player = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient crmClient;
        private string viewResults;

        public CyvoLinRun()
        {
            if (!InView)
            {
                RunInView();
                return;
            }
            crm.Start();
            player.Start();
            Task.Run(() => ServePlayer());
            CopySettings(Folder, "TCP;player;echo started >> player-starts &amp;&amp; echo 127.0.0.1;" + Port(player), Port(crm));
            Directory.CreateDirectory(Path.Combine(Folder, "media"));
            Directory.CreateDirectory(Path.Combine(Folder, "logo"));
            Run("ffmpeg", "-loglevel error -f lavfi -i color=c=black:s=64x64:d=1 -pix_fmt yuv420p " + Path.Combine(Folder, "media", "clip.mp4"));
            File.Copy(Path.Combine(Folder, "media", "clip.mp4"), Path.Combine(Folder, "logo", "Loading.mp4"));
            File.WriteAllText(Path.Combine(Folder, "media", "notes.txt"), "not a clip");

            Environment.CurrentDirectory = Folder;
            MethodInfo main = MainClass.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            new Thread(() => main.Invoke(null, new object[] { new[] { "-p", "./" } })) { IsBackground = true }.Start();

            Task<TcpClient> accept = crm.AcceptTcpClientAsync();
            Assert.True(accept.Wait(60000), "CyvoLin did not connect to the CRM service");
            crmClient = accept.Result;
            Task.Run(() =>
            {
                var reader = new StreamReader(crmClient.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim() != "")
                    {
                        crmMessages.Add(JObject.Parse(line));
                    }
                }
            });
        }

        /// <summary>
        /// The next message from CyvoLin to the CRM service with this code, skipping others.
        /// </summary>
        public JObject NextCrmMessage(int code, int timeoutMs = 30000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            JObject message;
            while (crmMessages.TryTake(out message, Math.Max((int)(end - DateTime.UtcNow).TotalMilliseconds, 0)))
            {
                if ((int)message["code"] == code)
                {
                    return message;
                }
            }
            throw new TimeoutException("No CRM message " + code);
        }

        public void SendCrm(int code, string value)
        {
            SendCrm(crmClient.GetStream(), code, value);
        }

        /// <summary>
        /// Sends a command line as the CRM service does.
        /// </summary>
        public static void SendCrm(Stream crmStream, int code, string value)
        {
            byte[] line = Encoding.UTF8.GetBytes(new JObject { ["type"] = "cmd", ["code"] = code, ["text"] = "", ["date"] = 0, ["value"] = value }.ToString(Newtonsoft.Json.Formatting.None) + "\n");
            crmStream.Write(line, 0, line.Length);
        }

        /// <summary>
        /// The next command CyvoLin sent to the player that starts with this text, skipping others.
        /// </summary>
        public string NextPlayerCommand(string start, int timeoutMs = 30000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            string command;
            while (PlayerCommands.TryTake(out command, Math.Max((int)(end - DateTime.UtcNow).TotalMilliseconds, 0)))
            {
                if (command.StartsWith(start))
                {
                    return command;
                }
            }
            throw new TimeoutException("No player command " + start);
        }

        /// <summary>
        /// Outside the view: asserts that the calling test passed in the view and returns true.
        /// Inside: returns false, and the test goes on.
        /// </summary>
        public bool PassedInView(Type test, [CallerMemberName] string name = null)
        {
            if (InView)
            {
                return false;
            }
            Assert.True(System.Text.RegularExpressions.Regex.IsMatch(viewResults, @"^\s*Passed " + test.FullName + "." + name + @" \[", System.Text.RegularExpressions.RegexOptions.Multiline), viewResults);
            return true;
        }

        public static void Run(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }

        public object Static(string name)
        {
            return MainClass.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        public void Dispose()
        {
            crm.Stop();
            player.Stop();
            try
            {
                if (viewFolder == null)
                {
                    Directory.Delete(Folder, true);
                }
            }
            catch
            {
            }
        }

        private void RunInView()
        {
            Directory.CreateDirectory(Folder);
            var start = new ProcessStartInfo(Path.Combine(RepoRoot(), "stubs", "private-view.sh"),
                "--net " + Path.Combine(Folder, "view") + " dotnet test " + new Uri(GetType().Assembly.CodeBase).LocalPath + " --logger \"console;verbosity=normal\" --filter \"" +
                string.Join("|", new[] { typeof(StartTests), typeof(CrmLinkTests), typeof(PlayerTests), typeof(LocalServiceTests), typeof(OldCoreServerTests) }.Select(test => "FullyQualifiedName~" + test.FullName + ".")) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["CYVOLIN_RUN_FOLDER"] = Folder;
            using (Process process = Process.Start(start))
            {
                Task<string> errors = process.StandardError.ReadToEndAsync();
                viewResults = process.StandardOutput.ReadToEnd() + errors.Result;
                process.WaitForExit();
            }
        }

        public static int Port(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void ServePlayer()
        {
            while (true)
            {
                TcpClient client = player.AcceptTcpClient();
                PlayerConnections.Add(client);
                Task.Run(() =>
                {
                    try
                    {
                        var reader = new StreamReader(client.GetStream());
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            PlayerCommands.Add(line.Trim());
                        }
                    }
                    catch (IOException)
                    {
                    }
                });
            }
        }

        public static string RepoRoot([CallerFilePath] string path = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", "..", ".."));
        }

        /// <summary>
        /// CyvoLin's shipped settings in a folder, with the player's start command (setting.xml's
        /// cmdComands) and the CRM service's port (PortServis) given.
        /// </summary>
        public static void CopySettings(string folder, string cmdComands, int portServis)
        {
            CopyFolder(Path.Combine(RepoRoot(), "CyvoLin", "settings"), folder);
            string settingXml = Path.Combine(folder, "setting.xml");
            File.WriteAllText(settingXml, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(settingXml),
                "<cmdComands>.*</cmdComands>", "<cmdComands>" + cmdComands + "</cmdComands>"));
            File.WriteAllText(Path.Combine(folder, "device", "SettingLocal.xml"),
                "<setting><PortServis>" + portServis + "</PortServis></setting>");
        }

        public static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }

    [CollectionDefinition("CyvoLin")]
    public class CyvoLinCollection : ICollectionFixture<CyvoLinRun>
    {
    }
}
