using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CoreService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelriVel;
using TcpEx;
using CoreServiceImpl = CoreService.CoreService;

namespace DorreNex.Tests.CoreService
{
    /// <summary>
    /// The CRM side of the core link, joined as CompositionRoot joins it, with the test playing
    /// the core as a TCP client on 127.0.0.1.
    /// </summary>
    public sealed class CoreLink : IDisposable
    {
        public CoreServiceImpl Service { get; }
        public CorePeer Core { get; } = new CorePeer();

        private CoreLink(CoreServiceImpl service) => Service = service;

        public static async Task<CoreLink> Start(TimeSpan? requestTimeout = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var config = new CoreServerConfig { Address = "127.0.0.1", Port = port, RequestTimeout = requestTimeout ?? TimeSpan.FromSeconds(5) };
            var server = new CoreServer(
                new TcpServer<byte[]>(JsonMessageProcessor.Factory(), new TcpClientConfig(1024, true, true)),
                new RequestHandler<int, CoreMessage>(config.RequestTimeout),
                config);
            var link = new CoreLink(new CoreServiceImpl(server, new CoreServiceConfig("crm/playlist.txt", false)));
            // The service checks the link with GET_SCREEN_ANGLE before it counts as up.
            link.Core.Replies[(int)CoreCmdCode.GetScreenAngle] = "0";
            Task initialize = link.Service.Initialize();
            await link.Core.Connect(port);
            await initialize.WaitAsync(TimeSpan.FromSeconds(10));
            return link;
        }

        public void Dispose()
        {
            Core.Dispose();
            Service.Dispose();
        }
    }

    /// <summary>
    /// Reads the service's newline-ended JSON commands, answers the codes it has a reply for as
    /// the core does (player commands by their name in text) and sends the core's own notices.
    /// </summary>
    public sealed class CorePeer : IDisposable
    {
        private readonly TcpClient _client = new TcpClient();
        private StreamWriter _writer;

        public ConcurrentDictionary<int, string> Replies { get; } = new ConcurrentDictionary<int, string>();
        public ConcurrentQueue<JObject> Received { get; } = new ConcurrentQueue<JObject>();

        public async Task Connect(int port)
        {
            await _client.ConnectAsync(IPAddress.Loopback, port);
            _writer = new StreamWriter(_client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
            _ = Task.Run(ReadLoop);
        }

        /// <summary>
        /// Connects once the port listens, waiting at most 30 s.
        /// </summary>
        public async Task ConnectWhenListening(int port)
        {
            for (int i = 0; !IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(l => l.Port == port); i++)
            {
                if (i == 300)
                {
                    throw new TimeoutException("The core server does not listen");
                }
                await Task.Delay(100);
            }
            await Connect(port);
        }

        private async Task ReadLoop()
        {
            var reader = new StreamReader(_client.GetStream());
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                var message = JObject.Parse(line);
                Received.Enqueue(message);
                int code = (int)message["code"];
                if (Replies.TryGetValue(code, out string value))
                {
                    string text = code == (int)CoreCmdCode.SendPlayerCommand ? ((string)message["value"]).Split(';', ' ')[0] : (string)message["text"];
                    await Send("cmd", code, text, value);
                }
            }
        }

        public Task Send(string type, int code, string text, string value)
        {
            var message = new { type, code, text, date = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), value };
            lock (_client)
            {
                _writer.Write(JsonConvert.SerializeObject(message) + "\n");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The first message the core got that has the code and, given a check, a value that passes it.
        /// </summary>
        public async Task<JObject> WaitFor(CoreCmdCode code, Func<string, bool> isValue = null, int seconds = 5)
        {
            for (int i = 0; i < seconds * 20; i++)
            {
                JObject message = Received.FirstOrDefault(m => (int)m["code"] == (int)code && (isValue == null || isValue((string)m["value"])));
                if (message != null)
                {
                    return message;
                }
                await Task.Delay(50);
            }
            throw new TimeoutException($"The core got no such {code}");
        }

        public void Dispose() => _client.Dispose();
    }
}
