/*
 * Immutable bundle of EAP settings for the EapNetworkConfig constructor, which copies each value
 * and turns a null identity or certificate path into an empty string.
 */
namespace PelriVel.Wifi
{
	public class EapMethodOptions
	{
		public string Identity { get; }
		public string ClientCertificatePath { get; }
		public WifiEapMethod EapMethod { get; }
		public bool ValidateCaCertificate { get; }

		public EapMethodOptions(string identity, string clientCertificatePath, WifiEapMethod eapMethod,
			bool validateCaCertificate)
		{
			Identity = identity;
			ClientCertificatePath = clientCertificatePath;
			EapMethod = eapMethod;
			ValidateCaCertificate = validateCaCertificate;
		}
	}
}
