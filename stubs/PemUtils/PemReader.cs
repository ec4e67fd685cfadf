// Stand-in for the PemUtils library's PemReader, written from its callers (SettingsWebServer RsaCryptoEngine):
// reads one PEM RSA key (public, PKCS#1 or PKCS#8 private) over the framework's PEM import.
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PemUtils
{
    public class PemReader
    {
        private readonly Stream _stream;
        private readonly bool _disposeStream;
        private readonly Encoding _encoding;

        public PemReader(Stream stream, bool disposeStream = false, Encoding encoding = null)
        {
            _stream = stream;
            _disposeStream = disposeStream;
            _encoding = encoding ?? Encoding.UTF8;
        }

        public RSAParameters ReadRsaKey()
        {
            string pem;
            using (var reader = new StreamReader(_stream, _encoding, true, 1024, !_disposeStream))
            {
                pem = reader.ReadToEnd();
            }

            using (var rsa = RSA.Create())
            {
                rsa.ImportFromPem(pem);
                return rsa.ExportParameters(pem.Contains("PRIVATE KEY"));
            }
        }
    }
}
