/*
 * Decrypts text sent by the web page and encrypts text with RSA. Keys come from an IRsaKeyManager:
 * RecreateEngine, which the constructor also calls, generates a new pair, writes the new public
 * key into the page's JavaScript file, then loads the private key into a provider that Decrypt and
 * Encrypt share. Until a load succeeds the provider is null and both methods throw
 * CryptographicException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PelriVel;
using PelriVel.Webpage;
using PemUtils;

namespace SettingsWebServer
{
    public sealed class RsaCryptoEngine : ICryptoEngine, IDecryptEngine, IDisposable
    {
        private RSACryptoServiceProvider _rsaProvider;
        private readonly IRsaKeyManager _rsaKeyManager;

        public int BlockLength { get; }

        public RsaCryptoEngine(IRsaKeyManager rsaKeyManager, RsaConfig config)
        {
            _rsaKeyManager = rsaKeyManager;
            BlockLength = config.BlockByteSize;
            RecreateEngine();
        }

        public void RecreateEngine()
        {
            try
            {
                // This order keeps the page key and the loaded private key from the same pair;
                // loading before generating would pick up the previous key.
                _rsaKeyManager.GenerateKeys();
                _rsaKeyManager.UpdateWebpageKey();
                var newProvider = CreateRsaProvider();
                // The new provider is built before the old one is disposed, so a failed load
                // leaves the previous provider in use; errors are logged, not rethrown.
                _rsaProvider?.Dispose();
                _rsaProvider = newProvider;
            }
            catch (Exception e)
            {
                Logger.Error("Encryption engine error. Webpage won't work: " + e.GetMessage());
            }
        }

        private RSACryptoServiceProvider CreateRsaProvider()
        {
            // The text is the private key PEM, so the imported provider can both decrypt and
            // encrypt.
            var key = _rsaKeyManager.ReadKey();
            using (var sr = new StringReader(key))
            {
                var stream = new MemoryStream(Encoding.UTF8.GetBytes(key));
                var pr = new PemReader(stream, false, null);
                var rsaParameters = pr.ReadRsaKey();

                var result = new RSACryptoServiceProvider();
                result.ImportParameters(rsaParameters);
                return result;
            }
        }


        /// <summary>
        /// Decrypts from web using the private key
        /// </summary>
        public string Decrypt(string encodedString)
        {
            if (_rsaProvider == null)
            {
                throw new CryptographicException("Can't initialize encryption engine");
            }
            var decryptedString = "";
            // Input is cut into fixed slices of BlockLength characters, each decoded and decrypted
            // on its own, and the results concatenated; with BlockLength 8, a 24-character input
            // gives three slices. Characters past the last full slice are not read.
            for (var i = 0; i < encodedString.Length / BlockLength; ++i)
            {
                var block = encodedString.Substring(BlockLength * i, BlockLength);
                var blockBytes = Convert.FromBase64String(block);
                // false selects PKCS#1 v1.5 padding rather than OAEP; Encrypt uses the same.
                var blockDecryptedBytes = _rsaProvider.Decrypt(blockBytes, false);
                decryptedString += Encoding.UTF8.GetString(blockDecryptedBytes);
            }
            return decryptedString;
        }

        /// <summary>
        /// Encrypts using the public key
        /// </summary>
        public string Encrypt(string text)
        {
            if (_rsaProvider == null)
            {
                throw new CryptographicException("Can't initialize encryption engine");
            }

            var plaintext = Encoding.UTF8.GetBytes(text);
            var encryptedBytes = _rsaProvider.Encrypt(plaintext, false);
            return Convert.ToBase64String(encryptedBytes);
        }

        public void Dispose()
        {
            _rsaProvider?.Dispose();
        }
    }
}
