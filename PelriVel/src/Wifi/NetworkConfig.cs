using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PelriVel.Wifi
{
	/// <summary>
	/// Base for one supplicant network={...} entry. Subclasses add their type-specific fields
	/// through SerializeFields.
	/// </summary>
	public abstract class NetworkConfig : INetworkConfig, IEquatable<NetworkConfig>
	{
		protected const string None = "NONE";
		protected const string Wpa2 = "WPA-PSK";
		protected const string Wep = "WEP";
		protected const string Eap = "WPA-EAP";
		protected const string HiddenNetworkText = "scan_ssid=1";

		public string Ssid { get; }
		public WifiSecurityType SecurityType { get; }
		public string Password { get; }
		public bool Hidden { get; }

		protected NetworkConfig(string ssid, string password, WifiSecurityType securityType, bool hidden)
		{
			Ssid = ssid;
			// Password is never null after construction, which lets subclasses test it with
			// IsNullOrEmpty.
			Password = password ?? "";
			SecurityType = securityType;
			Hidden = hidden;
		}

		public static NetworkConfig Create(string ssid, string password, WifiSecurityType securityType, bool hidden,
			EapMethodOptions eapOptions = null)
		{
			switch (securityType)
			{
				case WifiSecurityType.None:
					return new OpenNetworkConfig(ssid, hidden);
				case WifiSecurityType.Wep:
					return new WepNetworkConfig(ssid, password, hidden);
				case WifiSecurityType.Wpa2:
					return new Wpa2NetworkConfig(ssid, password, hidden);
				case WifiSecurityType.Eap:
					return new EapNetworkConfig(ssid, password, hidden, eapOptions);
				default:
					throw new ArgumentOutOfRangeException($"Unknown {nameof(WifiSecurityType)} value: {securityType}");
			}
		}

		/// <summary> Determines if the network configuration string describes WEP (Wired Equivalent Privacy) network.</summary>
		/// <returns> True if networkString describes WEP network, false otherwise. </returns>
		internal static bool IsWepConfig(string networkString)
		{
			return networkString.Contains("wep_key0=");
		}

		/// <summary> Determines if the network configuration string describes WPA2-PSK (WiFi Protected Access 2-Pre Shared Key) network.</summary>
		/// <returns> True if networkString describes WPA2-PSK network, false otherwise. </returns>
		internal static bool IsWpa2Config(string networkString)
		{
			return networkString.Contains("key_mgmt=WPA-PSK");
		}

		/// <summary> Determines if the network configuration string describes EAP (Extensible Authentication Protocol) network.</summary>
		/// <returns> True if networkString describes EAP network, false otherwise. </returns>
		internal static bool IsEapConfig(string networkString)
		{
			return networkString.Contains("key_mgmt=WPA-EAP");
		}

		/// <summary> Determines if the network configuration string describes WiFi connection to open network.</summary>
		/// <returns> True if networkString describes open network, false otherwise. </returns>
		internal static bool IsOpenNetworkConfig(string networkString)
		{
			// WEP entries also carry key_mgmt=NONE, so a wep_key0 field is what separates them
			// from open networks.
			return networkString.Contains("key_mgmt=NONE") && !IsWepConfig(networkString);
		}

		/// <summary> Validates the network configuration string as WPA2-PSK (WiFi Protected Access 2-Pre Shared Key) network.</summary>
		/// <returns> True if networkString is WPA2-PSK network, false otherwise. </returns>
		internal static bool IsWpa2ConfigDefaultCheck(string networkString)
		{
			return networkString.Contains("psk=");
		}

		/// <summary> Reads value of a field that is quoted. </summary>
		/// <param name="networkString"> Content of network configuration file. </param>
		/// <param name="fieldName"> Name of field. </param>
		/// <returns> Value of a field that is quoted, e.g. ssid fields. </returns>
		internal static string ReadFieldInQuotes(string networkString, string fieldName)
		{
			// The regex dot does not cross newlines, so the match stays on one line, and the
			// greedy quotes take everything from the first quote to the last one. The name is
			// neither escaped nor anchored, so the first line containing fieldName="..." wins.
			// Example: ssid="home" gives home.
			var ssidRecord = Regex.Match(networkString, fieldName + "\\s*=\\s*\".*\"");
			if (!ssidRecord.Success)
			{
				return null;
			}

			return Regex.Match(ssidRecord.Value, "\".*\"").Value.Trim('"');
		}

		internal static string ReadField(string networkString, string fieldName)
		{
			// A null field name matches the first non-empty line.
			var searchPattern = fieldName ?? "";
			var keyMgmtLine =
				networkString.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(s =>
					s.Trim().StartsWith(searchPattern, StringComparison.Ordinal));

			if (keyMgmtLine == null || !keyMgmtLine.Contains('='))
			{
				return null;
			}

			// The value is everything after the first '=', trimmed. Example: "\teap=EAP-TLS" gives
			// "EAP-TLS".
			return keyMgmtLine.Substring(keyMgmtLine.IndexOf('=') + 1).Trim();
		}

		internal static bool ContainsText(string networkString, string text)
		{
			return networkString.Contains(text);
		}

		/// <summary> Parsing NetworkConfig from networkString describing network config. </summary>
		/// <param name="networkString"> Network configuration stored in string. </param>
		/// <param name="config"> Parsed configuration </param>
		/// <returns> True if networkString describes WiFi connection to known network type (open, WEP, WPA2-PSK or EAP) and could be parsed, false otherwise. </returns>
		public static bool TryParse(string networkString, out NetworkConfig config)
		{
			if (string.IsNullOrEmpty(networkString))
			{
				Logger.Warn("Can't parse empty network string");
				config = null;
				return false;
			}

			// Order matters. The open check must exclude WEP, and the bare psk= check is a
			// fallback for entries with no recognized key_mgmt.
			if (IsOpenNetworkConfig(networkString))
			{
				config = OpenNetworkConfig.Parse(networkString);
			}
			else if (IsWepConfig(networkString))
			{
				config = WepNetworkConfig.Parse(networkString);
			}
			else if (IsWpa2Config(networkString))
			{
				config = Wpa2NetworkConfig.Parse(networkString);
			}
			else if (IsEapConfig(networkString))
			{
				config = EapNetworkConfig.Parse(networkString);
			}
			else if (IsWpa2ConfigDefaultCheck(networkString))
			{
				config = Wpa2NetworkConfig.Parse(networkString);
			}
			else
			{
				Logger.Debug("Unknown wpa_supplicant network config type");
				config = null;
				return false;
			}

			// A type-specific Parse returning null, such as an entry without an ssid, is reported
			// as failure.
			return config != null;
		}

		internal static WifiSecurityType ParseSecurityType(string securityTypeString)
		{
			if (securityTypeString == None)
			{
				return WifiSecurityType.None;
			}

			if (securityTypeString == Wpa2)
			{
				return WifiSecurityType.Wpa2;
			}

			if (securityTypeString == Eap)
			{
				return WifiSecurityType.Eap;
			}

			throw new Exception("Unkown WiFi security type: " + securityTypeString);
		}

		internal static string GetSecurityTypeString(WifiSecurityType type)
		{
			switch (type)
			{
				case WifiSecurityType.None:
					return None;
				case WifiSecurityType.Wep:
					return Wep;
				case WifiSecurityType.Wpa2:
					return Wpa2;
				case WifiSecurityType.Eap:
					return Eap;
				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		/// <summary>
		/// Field order: ssid, key_mgmt, optional scan_ssid, subclass fields, optional HT/VHT
		/// disable lines, then the closing brace. scan_ssid=1 is the text that Hidden is parsed
		/// back from.
		/// </summary>
		public string Serialize(bool enableWifiNMode)
		{
			var builder = new StringBuilder().AppendLine("network={").AppendLine("\tssid=\"" + Ssid + "\"")
				.AppendLine("\tkey_mgmt=" + GetSecurityTypeString(SecurityType));

			if (Hidden)
			{
				builder.AppendLine("\tscan_ssid=1");
			}

			SerializeFields(builder);

			// If WiFi N Mode is disabled then disable High Throughput (HT) for both 2.4 and 5GHz
			if (!enableWifiNMode)
			{
				builder.AppendLine("\tdisable_ht=1").AppendLine("\tdisable_vht=1");
			}

			builder.AppendLine("}");
			return builder.ToString();
		}

		// Fields that need to be added within network config of wpa_supplicant
		internal abstract void SerializeFields(StringBuilder builder);

		public virtual bool Equals(NetworkConfig other)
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

			// The exact runtime type must match, so configs of different subclasses with equal
			// base fields are never equal.
			return GetType() == obj.GetType() && EqualsInternal(this, (NetworkConfig)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hash = Ssid == null ? 0 : Ssid.GetHashCode();
				hash = hash * 397 ^ SecurityType.GetHashCode();
				hash = hash * 397 ^ (Password == null ? 0 : Password.GetHashCode());
				hash = hash * 397 ^ Hidden.GetHashCode();
				return hash;
			}
		}

		private static bool EqualsInternal(NetworkConfig left, NetworkConfig right)
		{
			return string.Equals(left.Ssid, right.Ssid) &&
				left.SecurityType == right.SecurityType &&
				string.Equals(left.Password, right.Password) &&
				left.Hidden == right.Hidden;
		}
	}
}
