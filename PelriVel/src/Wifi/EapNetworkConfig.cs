/*
 * Represents a WPA-EAP wireless network and converts it to and from a wpa_supplicant network
 * block. Parse reads quoted and unquoted fields with the base-class helpers, maps the eap token to
 * an enum through ParseWifiEapMethod, and builds the object through EapMethodOptions.
 * SerializeFields writes only the EAP-specific lines, after the base class has written ssid,
 * key_mgmt and scan_ssid. Equality and hashing cover both the EAP fields and the inherited network
 * fields.
 */
using System;
using System.Text;

namespace PelriVel.Wifi
{
	public class EapNetworkConfig : NetworkConfig, IEquatable<EapNetworkConfig>
	{
		protected const string Peap = "EAP-PEAP";
		protected const string Tls = "EAP-TLS";
		protected const string TunneledTls = "EAP-TTLS";
		protected const string Pwd = "EAP-pwd";

		public WifiEapMethod EapMethod { get; }
		public string ClientCertificatePath { get; }
		public string Identity { get; }
		public bool ValidateCaCertificate { get; }

		/// <summary>
		/// The security type is always Eap whatever the caller intends. A null password, identity
		/// or certificate path becomes an empty string, so serialization and equality never see
		/// null for these fields.
		/// </summary>
		public EapNetworkConfig(string ssid, string password, bool hidden, EapMethodOptions eapOptions)
			: base(ssid, password ?? "", WifiSecurityType.Eap, hidden)
		{
			if (eapOptions == null)
			{
				throw new ArgumentNullException(nameof(eapOptions));
			}

			EapMethod = eapOptions.EapMethod;
			ValidateCaCertificate = eapOptions.ValidateCaCertificate;
			ClientCertificatePath = eapOptions.ClientCertificatePath ?? "";
			Identity = eapOptions.Identity ?? "";
		}

		/// <summary>
		/// Returns null when ssid or eap is missing, which makes NetworkConfig.TryParse report
		/// failure. An unrecognized eap value throws instead of returning null.
		/// </summary>
		internal static EapNetworkConfig Parse(string networkString)
		{
			var ssid = ReadFieldInQuotes(networkString, "ssid");
			var password = ReadFieldInQuotes(networkString, "password");
			var identity = ReadFieldInQuotes(networkString, "identity");
			var eapMethodString = ReadField(networkString, "eap");
			// The quoted ca_cert value is stored as ClientCertificatePath, and SerializeFields
			// writes it back under the same ca_cert key, so the value round-trips.
			var caCertificate = ReadFieldInQuotes(networkString, "ca_cert");
			var isHidden = ContainsText(networkString, HiddenNetworkText);

			if (ssid == null || eapMethodString == null)
			{
				return null;
			}

			var eapMethod = ParseWifiEapMethod(eapMethodString);
			// Only the presence of a quoted ca_path turns on CA validation. Its value is ignored,
			// and serialization always writes back the fixed /etc/ssl/certs/ path.
			var validateCaPath = ReadFieldInQuotes(networkString, "ca_path") != null;
			var eapOptions = new EapMethodOptions(identity, caCertificate, eapMethod, validateCaPath);
			return new EapNetworkConfig(ssid, password, isHidden, eapOptions);
		}

		/// <summary>
		/// Matching is exact and case-sensitive, so for example "eap-peap" throws.
		/// </summary>
		internal static WifiEapMethod ParseWifiEapMethod(string eapMethodString)
		{
			if (eapMethodString == Peap)
			{
				return WifiEapMethod.Peap;
			}

			if (eapMethodString == Tls)
			{
				return WifiEapMethod.Tls;
			}

			if (eapMethodString == TunneledTls)
			{
				return WifiEapMethod.TunneledTls;
			}

			if (eapMethodString == Pwd)
			{
				return WifiEapMethod.Pwd;
			}

			throw new Exception("Unkown WiFi EAP method: " + eapMethodString);
		}

		internal static string GetWifiEapMethodString(WifiEapMethod method)
		{
			switch (method)
			{
				case WifiEapMethod.Peap:
					return Peap;
				case WifiEapMethod.Tls:
					return Tls;
				case WifiEapMethod.TunneledTls:
					return TunneledTls;
				case WifiEapMethod.Pwd:
					return Pwd;
				default:
					throw new ArgumentOutOfRangeException(nameof(method), method, null);
			}
		}

		internal override void SerializeFields(StringBuilder builder)
		{
			builder.AppendLine("\teap=" + GetWifiEapMethodString(EapMethod));

			// The constructor turns a null password into an empty string, so a parsed network
			// without a password round-trips with no password line.
			if (!string.IsNullOrEmpty(Password))
			{
				builder.AppendLine("\tpassword=\"" + Password + "\"");
			}

			if (!string.IsNullOrEmpty(Identity))
			{
				builder.AppendLine("\tidentity=\"" + Identity + "\"");
			}

			if (!string.IsNullOrEmpty(ClientCertificatePath))
			{
				builder.AppendLine("\tca_cert=\"" + ClientCertificatePath + "\"");
			}

			if (ValidateCaCertificate)
			{
				builder.AppendLine("\tca_path=\"/etc/ssl/certs/\"");
			}
		}

		public virtual bool Equals(EapNetworkConfig other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return EqualsInternal(this, other);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// Requires the exact runtime type, so a derived instance never equals a plain
			// EapNetworkConfig here; the typed Equals overload skips this check.
			return GetType() == obj.GetType() && EqualsInternal(this, (EapNetworkConfig)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Mixes every field that EqualsInternal compares using the
				// multiply-by-397-then-XOR pattern, so equal objects hash alike. The unchecked
				// block lets the multiplication wrap instead of throwing on overflow.
				var hash = EapMethod.GetHashCode();
				hash = hash * 397 ^ (ClientCertificatePath == null ? 0 : ClientCertificatePath.GetHashCode());
				hash = hash * 397 ^ (Identity == null ? 0 : Identity.GetHashCode());
				hash = hash * 397 ^ ValidateCaCertificate.GetHashCode();
				hash = hash * 397 ^ (Ssid == null ? 0 : Ssid.GetHashCode());
				hash = hash * 397 ^ SecurityType.GetHashCode();
				hash = hash * 397 ^ (Password == null ? 0 : Password.GetHashCode());
				hash = hash * 397 ^ Hidden.GetHashCode();
				return hash;
			}
		}

		private static bool EqualsInternal(EapNetworkConfig left, EapNetworkConfig right)
		{
			return left.EapMethod == right.EapMethod &&
				string.Equals(left.ClientCertificatePath, right.ClientCertificatePath) &&
				string.Equals(left.Identity, right.Identity) &&
				left.ValidateCaCertificate == right.ValidateCaCertificate &&
				string.Equals(left.Ssid, right.Ssid) &&
				left.SecurityType == right.SecurityType &&
				string.Equals(left.Password, right.Password) &&
				left.Hidden == right.Hidden;
		}
	}
}
