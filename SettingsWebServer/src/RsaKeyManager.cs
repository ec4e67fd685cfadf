/*
 * Manages RSA key files on an IFileSystem: generates keys through an IRsaKeyGenerator at the
 * configured size, reads the private key PEM, and copies the public key into a JavaScript file
 * found in the key directory by name prefix. RsaCryptoEngine calls GenerateKeys, UpdateWebpageKey
 * and ReadKey in that order.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using PelriVel;
using PelriVel.Webpage;

namespace SettingsWebServer
{
    public sealed class RsaKeyManager : IRsaKeyManager
    {
        public RsaConfig Config { get; }

        public IRsaKeyGenerator RsaKeyGenerator { get; }

        public IFileSystem FileSystem { get; }

        public RsaKeyManager(IRsaKeyGenerator rsaKeyGenerator, IFileSystem fileSystem, RsaConfig config)
        {
            Config = config;
            RsaKeyGenerator = rsaKeyGenerator;
            FileSystem = fileSystem;
            // The key directory must exist before GetJsKeyPath enumerates it.
            Utilities.CreateDirectory(FileSystem, config.KeyDirectoryPath);
        }

        public void UpdateWebpageKey()
        {
            var jsKeyFilePath = GetJsKeyPath();
            var text = FileSystem.File.ReadAllText(Config.KeyGeneratorSettings.PublicKeyPath);
            var jsCode = FileSystem.File.ReadAllText(jsKeyFilePath);
            var result = InjectKeyToJsFile(jsCode, text);
            FileSystem.File.WriteAllText(jsKeyFilePath, result);
        }

        public string InjectKeyToJsFile(string jsCode, string key)
        {
            var keyStart = jsCode.IndexOf("-----BEGIN PUBLIC KEY-----", StringComparison.Ordinal);
            var keyEnd = jsCode.IndexOf("-----END PUBLIC KEY-----", StringComparison.Ordinal);
            // The span runs from the start of the BEGIN marker to the end of the END marker; e.g.
            // BEGIN at 10 and END at 400 gives 390 + 24 = 414 characters replaced. Both markers
            // must be present in the file.
            var oldKeyLength = keyEnd - keyStart + "-----END PUBLIC KEY-----".Length;
            // Line breaks are stripped so the new key, markers included, is inserted as a single
            // line.
            var newKey = key.Replace("\n", "").Replace("\r", "");
            return jsCode.Remove(keyStart, oldKeyLength).Insert(keyStart, newKey);
        }

        public string GetJsKeyPath()
        {
            try
            {
                // Returns the first enumerated file whose name starts with the prefix; if none
                // matches, First throws, and the error is logged and then rethrown.
                return FileSystem.Directory.EnumerateFiles(Config.KeyDirectoryPath).First(f => FileSystem.Path.GetFileName(f).StartsWith(Config.JsKeyFilePrefix, StringComparison.Ordinal));
            }
            catch (Exception e)
            {
                Logger.Error("Can't find JS key file path: " + e.GetMessage());
                throw;
            }
        }

        public void GenerateKeys() => RsaKeyGenerator.GenerateKeys(Config.KeySize);

        public string ReadKey()
        {
            using (var sr = FileSystem.File.OpenText(Config.KeyGeneratorSettings.PrivateKeyPath))
            {
                return sr.ReadToEnd();
            }
        }
    }

}
