// Stand-in for the cloud platform server, written from its client (PlatformService and
// PlatformRoutes): a plain HTTP server on 127.0.0.1 that serves what is placed in its data folder
// and stores what devices upload. It refuses every activation and sends no licence features.
//   settings.json            device settings (its "features" are always sent empty)
//   playlist.json            the playlist ({"message": [items], "synchronized", "key"})
//   power-management.json    the power schedule
//   media/<id>               media files (byte ranges, Content-MD5 of each answer in hex)
//   packages/<name>_<version>.deb   packages offered as one scheduled update, served in chunks
//   fpga/<name>_<version>.deb       the firmware package
//   uploads/                 logs, analytics and the SSH public key sent by devices
// Usage: PlatformServer [--port 8900] [--data platform-data] [--chunk-size 1048576]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PlatformServer
{
    public static class Program
    {
        private static string _data = "platform-data";
        private static int _chunkSize = 1048576;

        public static void Main(string[] args)
        {
            var port = 8900;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": _data = args[i + 1]; break;
                    case "--chunk-size": _chunkSize = int.Parse(args[i + 1]); break;
                }
            }

            Directory.CreateDirectory(Path.Combine(_data, "uploads"));
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Platform stand-in on http://127.0.0.1:{port}, data in {Path.GetFullPath(_data)}");
            while (true)
            {
                var context = listener.GetContext();
                Task.Run(() => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var key = request.HttpMethod + " " + path;
            Console.WriteLine(key);
            response.Headers["Date"] = DateTime.UtcNow.ToString("r");
            try
            {
                Match match;
                if (key == "POST /api/device/0/init")
                    Json(response, 403, new { errorMessage = "Activation refused: the platform stand-in activates no device" });
                else if (key == "GET /api/v2/devices/me/settings")
                    Json(response, 200, Settings());
                else if (key == "GET /api/device/0/playlist")
                    File(response, "playlist.json", "{\"message\":[]}");
                else if (key == "GET /api/v1/boxes/me/power-management")
                    File(response, "power-management.json", "{}");
                else if (key == "POST /api/v1/devices/me/settings/pin-code")
                    Json(response, 200, new { code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString() });
                else if (key == "POST /api/v1/devices/me/settings/app-token")
                    Json(response, 200, new { appToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant() });
                else if (key == "POST /api/device/0/wall-fragment-ready")
                    Bytes(response, 200, Array.Empty<byte>());
                else if (key == "POST /api/v1/devices/me/logs" || key == "POST /api/v1/devices/me/analytics")
                    Store(request, response, Path.GetFileName(path) + ".jsonl", true);
                else if (key == "PUT /api/v1/devices/me/support/public-key")
                    Store(request, response, "ssh-public-key", false);
                else if (key == "GET /api/v2/scheduled-updates")
                    Json(response, 200, Updates());
                else if (key == "GET /api/v1/available-packages/fpga")
                    PackageInfo(response, Packages("fpga").FirstOrDefault());
                else if ((match = Regex.Match(key, "^GET /api/v1/available-packages/([^/]+)/chunks/([0-9]+)$")).Success)
                    Chunk(response, FindPackage(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
                else if ((match = Regex.Match(key, "^GET /api/v1/available-packages/([^/]+)$")).Success)
                    PackageInfo(response, FindPackage(match.Groups[1].Value));
                else if ((match = Regex.Match(key, "^GET /api/device/0/media/([^/]+)$")).Success)
                    Media(request, response, Path.Combine(_data, "media", Path.GetFileName(match.Groups[1].Value)));
                else
                    Bytes(response, 404, Array.Empty<byte>());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                try { Bytes(response, 500, Encoding.UTF8.GetBytes(ex.Message)); } catch { }
            }
        }

        /// <summary>
        /// The placed settings, or a bare device; licence features are never sent.
        /// </summary>
        private static JsonNode Settings()
        {
            var path = Path.Combine(_data, "settings.json");
            var settings = System.IO.File.Exists(path)
                ? JsonNode.Parse(System.IO.File.ReadAllText(path))
                : new JsonObject { ["deviceId"] = "stand-in-device", ["commands"] = new JsonObject() };
            settings["features"] = new JsonObject();
            return settings;
        }

        private static IEnumerable<string> Packages(string folder)
        {
            var path = Path.Combine(_data, folder);
            return Directory.Exists(path) ? Directory.GetFiles(path, "*.deb").OrderBy(p => p, StringComparer.Ordinal) : Enumerable.Empty<string>();
        }

        private static string FindPackage(string id)
            => Packages("packages").Concat(Packages("fpga")).FirstOrDefault(p => Path.GetFileNameWithoutExtension(p) == id);

        /// <summary>
        /// All packages form one update; its id changes whenever a package changes.
        /// </summary>
        private static object[] Updates()
        {
            var packages = Packages("packages").Select(p => new FileInfo(p)).ToList();
            if (packages.Count == 0)
            {
                return Array.Empty<object>();
            }

            var updateId = Hex(MD5.HashData(Encoding.UTF8.GetBytes(string.Join("|", packages.Select(p => p.Name + ":" + p.Length + ":" + p.LastWriteTimeUtc.Ticks)))));
            return new object[]
            {
                new
                {
                    updateId,
                    createdDate = packages.Max(p => p.LastWriteTimeUtc),
                    packages = packages.Select(p => new
                    {
                        packageId = Path.GetFileNameWithoutExtension(p.Name),
                        name = NameVersion(p.FullName).Name,
                        version = NameVersion(p.FullName).Version,
                        size = p.Length,
                        isForced = false,
                        isDelayed = false
                    })
                }
            };
        }

        private static (string Name, string Version) NameVersion(string path)
        {
            var id = Path.GetFileNameWithoutExtension(path);
            var divider = id.IndexOf('_');
            return divider < 0 ? (id, id) : (id.Substring(0, divider), id.Substring(divider + 1));
        }

        private static void PackageInfo(HttpListenerResponse response, string path)
        {
            if (path == null)
            {
                Bytes(response, 404, Array.Empty<byte>());
                return;
            }

            var size = new FileInfo(path).Length;
            Json(response, 200, new
            {
                id = Path.GetFileNameWithoutExtension(path),
                name = NameVersion(path).Name,
                version = NameVersion(path).Version,
                hash = Hex(MD5.HashData(System.IO.File.ReadAllBytes(path))),
                format = "deb",
                size,
                chunkSize = _chunkSize,
                chunkCount = (int)((size + _chunkSize - 1) / _chunkSize),
                isForced = false,
                isDelayed = false
            });
        }

        private static void Chunk(HttpListenerResponse response, string path, int index)
        {
            var length = path == null ? 0 : new FileInfo(path).Length;
            var start = (long)index * _chunkSize;
            if (start >= length)
            {
                Bytes(response, 404, Array.Empty<byte>());
                return;
            }

            WithHash(response, 200, ReadRange(path, start, (int)Math.Min(_chunkSize, length - start)));
        }

        /// <summary>
        /// Answers a "bytes=a-b" range with 206, anything else with the whole file.
        /// </summary>
        private static void Media(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            if (!System.IO.File.Exists(path))
            {
                Bytes(response, 404, Array.Empty<byte>());
                return;
            }

            var range = Regex.Match(request.Headers["Range"] ?? "", @"^bytes=(\d+)-(\d*)$");
            if (!range.Success)
            {
                WithHash(response, 200, System.IO.File.ReadAllBytes(path));
                return;
            }

            var length = new FileInfo(path).Length;
            var start = long.Parse(range.Groups[1].Value);
            var end = range.Groups[2].Value.Length > 0 ? Math.Min(long.Parse(range.Groups[2].Value), length - 1) : length - 1;
            if (start > end)
            {
                response.Headers["Content-Range"] = $"bytes */{length}";
                Bytes(response, 416, Array.Empty<byte>());
                return;
            }

            response.Headers["Content-Range"] = $"bytes {start}-{end}/{length}";
            WithHash(response, 206, ReadRange(path, start, (int)(end - start + 1)));
        }

        /// <summary>
        /// Reads only the asked part, so each chunk of a large file does not read the whole file.
        /// </summary>
        private static byte[] ReadRange(string path, long start, int count)
        {
            var data = new byte[count];
            using (var stream = System.IO.File.OpenRead(path))
            {
                stream.Position = start;
                stream.ReadExactly(data);
            }

            return data;
        }

        private static void Store(HttpListenerRequest request, HttpListenerResponse response, string filename, bool append)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var path = Path.Combine(_data, "uploads", filename);
            lock (typeof(Program))
            {
                if (append)
                    System.IO.File.AppendAllText(path, body.Replace("\n", " ") + "\n");
                else
                    System.IO.File.WriteAllText(path, body);
            }

            Bytes(response, 200, Array.Empty<byte>());
        }

        private static void File(HttpListenerResponse response, string filename, string fallback)
        {
            var path = Path.Combine(_data, filename);
            var text = System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : fallback;
            response.ContentType = "application/json";
            Bytes(response, 200, Encoding.UTF8.GetBytes(text));
        }

        private static void Json(HttpListenerResponse response, int status, object value)
        {
            response.ContentType = "application/json";
            Bytes(response, status, JsonSerializer.SerializeToUtf8Bytes(value));
        }

        private static void WithHash(HttpListenerResponse response, int status, byte[] data)
        {
            response.ContentType = "application/octet-stream";
            response.Headers["Content-MD5"] = Hex(MD5.HashData(data));
            Bytes(response, status, data);
        }

        private static void Bytes(HttpListenerResponse response, int status, byte[] data)
        {
            response.StatusCode = status;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        private static string Hex(byte[] hash) => Convert.ToHexString(hash).ToLowerInvariant();
    }
}
