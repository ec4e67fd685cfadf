using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorreNex.Tests.SettingsWebServer
{
    /// <summary>
    /// Does what the pages' key.js does: keeps the session cookie, starts the encrypted session
    /// with the public key the server wrote into the key file, logs in with the PIN and sends and
    /// reads base64 AES-CBC bodies.
    /// </summary>
    public sealed class PageClient : IDisposable
    {
        private readonly HttpClient _http;
        private readonly Aes _aes = Aes.Create();

        public PageClient(string baseUri)
        {
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
            _http = new HttpClient(handler) { BaseAddress = new Uri(baseUri) };
            // One connection a request: the listener drops idle kept-alive connections.
            _http.DefaultRequestHeaders.ConnectionClose = true;
        }

        public Task<HttpResponseMessage> Get(string path) => _http.GetAsync(path);

        public async Task StartSession()
        {
            string script = await _http.GetStringAsync("/public-key.js");
            string key = Regex.Match(script, "-----BEGIN PUBLIC KEY-----(.*?)-----END PUBLIC KEY-----").Groups[1].Value;
            using var rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(key), out _);

            byte[] message = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { key = Convert.ToHexString(_aes.Key), iv = Convert.ToHexString(_aes.IV) }));
            var body = new StringBuilder();
            int chunk = rsa.KeySize / 8 - 11;
            for (int i = 0; i < message.Length; i += chunk)
            {
                body.Append(Convert.ToBase64String(rsa.Encrypt(message.AsSpan(i, Math.Min(chunk, message.Length - i)).ToArray(), RSAEncryptionPadding.Pkcs1)));
            }

            var response = await _http.PostAsync("/start-encrypted-session", new StringContent(body.ToString()));
            response.EnsureSuccessStatusCode();
        }

        public Task<Reply> Login(string pin) => Post("/log-in", new { PIN = pin });

        public Task<Reply> Post(string path, object body = null) => Send(HttpMethod.Post, path, body ?? new { });

        /// <summary>
        /// GET routes are sent without a body, as the page's script does.
        /// </summary>
        public async Task<Reply> Send(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (method != HttpMethod.Get)
            {
                byte[] plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                request.Content = new StringContent(Convert.ToBase64String(_aes.EncryptCbc(plain, _aes.IV)));
            }

            var response = await _http.SendAsync(request);
            string text = await response.Content.ReadAsStringAsync();
            try
            {
                text = Encoding.UTF8.GetString(_aes.DecryptCbc(Convert.FromBase64String(text), _aes.IV));
            }
            catch (Exception)
            {
                // Refusals made before the session is read (401, 422, 503) come as plain text.
            }

            JToken json = null;
            try
            {
                json = JToken.Parse(text);
            }
            catch (Exception)
            {
            }

            return new Reply(response.StatusCode, text, json);
        }

        public void Dispose()
        {
            _http.Dispose();
            _aes.Dispose();
        }
    }

    public sealed record Reply(HttpStatusCode Status, string Text, JToken Json);
}
