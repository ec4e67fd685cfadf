/*
 * Holds the RSA settings: where keys are generated, the name prefix of the JavaScript key file,
 * key size, block length and key directory; the attributes bound each value.
 */
using System.ComponentModel.DataAnnotations;
using PelriVel;

namespace SettingsWebServer
{
    public class RsaConfig
    {
        public RsaKeyGeneratorConfig KeyGeneratorSettings { get; private set; }

        [NonEmptyString]
        public string JsKeyFilePrefix { get;private set; }

        /// <summary>
        /// Key size in bits, passed on to the key generator.
        /// </summary>
        [Range(1024, 4096)]
        public int KeySize { get; private set; }

        /// <summary>
        /// Length in characters of each Base64 slice that RsaCryptoEngine.Decrypt cuts from its
        /// input.
        /// </summary>
        [Range(1, 4096)]
        public int BlockByteSize { get; private set; }

        [NonEmptyString]
        public string KeyDirectoryPath { get; set; }

        public RsaConfig(RsaKeyGeneratorConfig keyGeneratorSettings, string jsKeyFilePrefix, int keySize, int blockByteSize, string keyDirectoryPath)
        {
            KeyGeneratorSettings = keyGeneratorSettings;
            JsKeyFilePrefix = jsKeyFilePrefix;
            KeySize = keySize;
            BlockByteSize = blockByteSize;
            KeyDirectoryPath = keyDirectoryPath;
        }

        public RsaConfig()
        {
        }
    }
}
