/*
 * Encrypts and decrypts strings with AES in CBC mode with PKCS7 padding, using the key and IV from
 * an AesConfig, and carries ciphertext as Base64 text. One AesManaged instance is built in the
 * constructor and shared by both directions; each call creates its own encryptor or decryptor from
 * it, and Dispose releases it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using PelriVel.Webpage;

namespace SettingsWebServer
{
    public sealed class AesCryptoEngine : IAesCryptoEngine
    {
        public AesConfig Config { get; }

        private readonly AesManaged _aes;

        public AesCryptoEngine(AesConfig config)
        {
            Config = config;
            _aes = new AesManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                IV = config.IV,
                Key = config.Key
            };
        }

        public string Decrypt(string encodedString)
        {
            // Null or empty input yields an empty string without touching the cipher.
            if (string.IsNullOrEmpty(encodedString))
            {
                return "";
            }
            var inputBytes = Convert.FromBase64String(encodedString);

            using (var ms = new MemoryStream(inputBytes))
            using (var decryptor = _aes.CreateDecryptor())
            using (var cryptoStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
            using (var streamReader = new StreamReader(cryptoStream))
            {
                return streamReader.ReadToEnd();
            }
        }

        public string Encrypt(string text)
        {
            using (var ms = new MemoryStream())
            using (var encryptor = _aes.CreateEncryptor())
            using (var cryptoStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
            {
                // The writer is closed before the stream is read so the final padded block is
                // written; calling ToArray earlier would drop it.
                using (var writer = new StreamWriter(cryptoStream))
                {
                    writer.Write(text);
                }
                var inputBytes = ms.ToArray();
                return Convert.ToBase64String(inputBytes);
            }
        }

        public void RecreateEngine()
        {
        }

        public void Dispose() => _aes.Dispose();
    }
}
