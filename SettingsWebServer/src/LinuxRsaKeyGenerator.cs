/*
 * Generates an RSA key pair by running openssl through an ITerminal, writing the private key first
 * and then deriving the public key from that file.
 */
using System.IO;
using PelriVel;
using PelriVel.Webpage;

namespace SettingsWebServer
{
    public class LinuxRsaKeyGenerator : IRsaKeyGenerator
    {
        private readonly ITerminal _terminal;

        public RsaKeyGeneratorConfig Config { get; }

        public LinuxRsaKeyGenerator(ITerminal terminal, RsaKeyGeneratorConfig config)
        {
            Config = config;
            _terminal = terminal;
        }

        public void GenerateKeys(int keySize)
        {
            // Both parent directories are created first because openssl writes to the paths
            // exactly as given.
            Utilities.CreateDirectory(Path.GetDirectoryName(Config.PrivateKeyPath));
            Utilities.CreateDirectory(Path.GetDirectoryName(Config.PublicKeyPath));
            _terminal.Execute($"openssl genrsa -out {Config.PrivateKeyPath} {keySize}");
            // Must run after genrsa, since it reads the private key file that command just wrote.
            _terminal.Execute($"openssl rsa -in {Config.PrivateKeyPath} -outform PEM -pubout -out {Config.PublicKeyPath}");
        }
    }
}
