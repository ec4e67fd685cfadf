// Stand-in for the HttpClientWrapper library (not served), written from its callers:
// the server certificate check of every client: valid certificates pass, an expired one passes
// when TrustExpiredCertificate is set, and a trusted host's certificate always passes.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace HttpClientWrapper
{
    public static class HttpsManager
    {
        private static readonly ConcurrentDictionary<string, bool> _trustedHosts = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public static bool TrustExpiredCertificate { get; set; }

        public static void AddTrustedHost(string host) => _trustedHosts[host] = true;

        internal static bool ValidateCertificate(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }

            if (request?.RequestUri != null && _trustedHosts.ContainsKey(request.RequestUri.Host))
            {
                return true;
            }

            return TrustExpiredCertificate
                   && errors == SslPolicyErrors.RemoteCertificateChainErrors
                   && chain != null
                   && chain.ChainStatus.All(s => s.Status == X509ChainStatusFlags.NotTimeValid);
        }
    }
}
