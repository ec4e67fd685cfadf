/*
 * Holds the file paths where the public and private RSA keys are written and later read; both must
 * be non-empty.
 */
using PelriVel;

namespace SettingsWebServer
{
    public class RsaKeyGeneratorConfig
    {
        [NonEmptyString]
        public string PublicKeyPath { get; set; }

        [NonEmptyString]
        public string PrivateKeyPath { get; set; }

        public RsaKeyGeneratorConfig(string publicKeyPath, string privateKeyPath)
        {
            PublicKeyPath = publicKeyPath;
            PrivateKeyPath = privateKeyPath;
        }

        public RsaKeyGeneratorConfig()
        {
        }
    }
}
