// Stand-in for the PemUtils library's PemWriter, written from its callers (SettingsWebServer CrossPlatformRsaKeyGenerator):
// writes an RSA key as a PEM block (SubjectPublicKeyInfo "PUBLIC KEY", PKCS#1 "RSA PRIVATE KEY")
// over the framework's key export, wrapping the base64 at the given line length.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PemUtils
{
    public class PemWriter : IDisposable
    {
        private readonly Stream _stream;
        private readonly int _lineLength;
        private readonly bool _disposeStream;
        private readonly Encoding _encoding;

        public PemWriter(Stream stream, int lineLength = 64, bool disposeStream = false, Encoding encoding = null)
        {
            _stream = stream;
            _lineLength = lineLength;
            _disposeStream = disposeStream;
            _encoding = encoding ?? Encoding.UTF8;
        }

        public void WritePublicKey(RSA rsa) => Write("PUBLIC KEY", rsa.ExportSubjectPublicKeyInfo());

        public void WritePrivateKey(RSA rsa) => Write("RSA PRIVATE KEY", rsa.ExportRSAPrivateKey());

        private void Write(string label, byte[] der)
        {
            var base64 = Convert.ToBase64String(der);
            var text = new StringBuilder($"-----BEGIN {label}-----\n");
            for (var i = 0; i < base64.Length; i += _lineLength)
            {
                text.Append(base64, i, Math.Min(_lineLength, base64.Length - i)).Append('\n');
            }
            text.Append($"-----END {label}-----\n");
            var bytes = _encoding.GetBytes(text.ToString());
            _stream.Write(bytes, 0, bytes.Length);
            _stream.Flush();
        }

        public void Dispose()
        {
            if (_disposeStream)
            {
                _stream.Dispose();
            }
        }
    }
}
