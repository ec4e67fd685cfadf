// Stand-in for the custom CMS server the device polls, written from its callers
// (SingleAppService.CustomCms.CustomCmsClient): a small HTTP server on 127.0.0.1.
//   GET  /commands            (header deviceId) → <data>/<deviceId>/commands.json, or no commands
//   GET  /media/{id}          → <data>/media/{id}, with Content-MD5 (hex, as the device checks it)
//   POST /command-responses   (header deviceId) → stored as <data>/<deviceId>/responses/<n>.json;
//                               the answered commands are taken out of commands.json
// Usage: CustomCmsServer <data folder> [port, default 8095]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace CustomCmsServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "cms-data");
            var port = args.Length > 1 ? int.Parse(args[1]) : 8095;
            using (var server = new CmsServer(dataFolder, port))
            {
                server.Start();
                Console.WriteLine($"Custom CMS stand-in on http://127.0.0.1:{server.Port}/, data in {dataFolder}");
                Task.Delay(-1).Wait();
            }
        }
    }

    public sealed class CmsServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lockObject = new object();

        public string DataFolder { get; }
        public int Port { get; }

        public CmsServer(string dataFolder, int port)
        {
            DataFolder = dataFolder;
            Port = port;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            Directory.CreateDirectory(DataFolder);
            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.Url.AbsolutePath.TrimEnd('/');
                var deviceId = request.Headers["deviceId"];
                Console.WriteLine($"{request.HttpMethod} {path} deviceId={deviceId}");
                if (request.HttpMethod == "GET" && path.StartsWith("/media/"))
                {
                    SendMedia(response, Uri.UnescapeDataString(path.Substring("/media/".Length)));
                }
                else if (string.IsNullOrEmpty(deviceId) || deviceId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || deviceId.StartsWith("."))
                {
                    Send(response, HttpStatusCode.BadRequest, "deviceId header is missing");
                }
                else if (request.HttpMethod == "GET" && path == "/commands")
                {
                    var commandsPath = Path.Combine(DataFolder, deviceId, "commands.json");
                    lock (_lockObject)
                    {
                        Send(response, HttpStatusCode.OK, File.Exists(commandsPath) ? File.ReadAllText(commandsPath) : "{\"commands\":[]}");
                    }
                }
                else if (request.HttpMethod == "POST" && path == "/command-responses")
                {
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }

                    StoreResponses(deviceId, body);
                    Send(response, HttpStatusCode.OK, "");
                }
                else
                {
                    Send(response, HttpStatusCode.NotFound, "");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Request error: {ex.Message}");
                Send(response, HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        private void SendMedia(HttpListenerResponse response, string id)
        {
            var mediaPath = Path.Combine(DataFolder, "media", Path.GetFileName(id));
            if (!File.Exists(mediaPath))
            {
                Send(response, HttpStatusCode.NotFound, "");
                return;
            }

            var data = File.ReadAllBytes(mediaPath);
            response.AddHeader("Content-MD5", Convert.ToHexString(MD5.HashData(data)));
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        /// <summary>
        /// The responses are kept as sent; each answered command id leaves the device's queue.
        /// </summary>
        private void StoreResponses(string deviceId, string body)
        {
            var deviceFolder = Path.Combine(DataFolder, deviceId);
            var responsesFolder = Path.Combine(deviceFolder, "responses");
            lock (_lockObject)
            {
                Directory.CreateDirectory(responsesFolder);
                var index = Directory.GetFiles(responsesFolder, "*.json").Length + 1;
                // Written aside and moved in, so a reader never sees half a file.
                var responsePath = Path.Combine(responsesFolder, $"{index}.json");
                File.WriteAllText(responsePath + ".part", body);
                File.Move(responsePath + ".part", responsePath);

                var commandsPath = Path.Combine(deviceFolder, "commands.json");
                var responses = JsonNode.Parse(body)?["responses"]?.AsArray();
                if (!File.Exists(commandsPath) || responses == null)
                {
                    return;
                }

                var answeredIds = responses.Select(r => (int?)r?["id"]).ToList();
                var queue = JsonNode.Parse(File.ReadAllText(commandsPath));
                var commands = queue["commands"]?.AsArray();
                foreach (var command in commands?.Where(c => answeredIds.Contains((int?)c?["id"])).ToList() ?? new())
                {
                    commands.Remove(command);
                }

                File.WriteAllText(commandsPath, queue.ToJsonString());
            }
        }

        private static void Send(HttpListenerResponse response, HttpStatusCode status, string text)
        {
            var data = Encoding.UTF8.GetBytes(text);
            response.StatusCode = (int)status;
            response.ContentType = "application/json";
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        public void Dispose() => _listener.Close();
    }
}
