/*
 * Creates a new RSA key pair in managed code and saves the public and private halves as PEM files
 * at the paths in RsaKeyGeneratorConfig, with no external tool.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PelriVel.Webpage;
using PemUtils;

namespace SettingsWebServer
{
    public class CrossPlatformRsaKeyGenerator : IRsaKeyGenerator
    {
        public RsaKeyGeneratorConfig Config { get; }

        public CrossPlatformRsaKeyGenerator(RsaKeyGeneratorConfig config) => Config = config;

        public void GenerateKeys(int keySize)
        {
            // Constructing the provider with a size generates a fresh key pair of that many bits,
            // e.g. 2048.
            using (var rsa = new RSACryptoServiceProvider(keySize))
            using (var publicWriter = CreatePemWriter(Config.PublicKeyPath))
            using (var privateWriter = CreatePemWriter(Config.PrivateKeyPath))
            {
                publicWriter.WritePublicKey(rsa);
                privateWriter.WritePrivateKey(rsa);
            }
        }

        internal static PemWriter CreatePemWriter(string filePath)
        {
            // FileMode.Create overwrites any existing key file at this path.
            var fileStream = File.Open(filePath, FileMode.Create, FileAccess.Write);
            return new PemWriter(fileStream, 64, true, Encoding.UTF8);
        }
    }
}
