using System.Text;

namespace PelriVel.Wifi
{
	/// <summary>
	/// A supplicant network entry using key_mgmt=WPA-PSK with a quoted psk passphrase.
	/// </summary>
	public class Wpa2NetworkConfig : NetworkConfig
	{
		public Wpa2NetworkConfig(string ssid, string password, bool hidden)
			: base(ssid, password, WifiSecurityType.Wpa2, hidden)
		{
		}

		/// <summary>
		/// A WPA2 passphrase is 8 to 63 characters long.
		/// </summary>
		public static bool IsCorrectPassword(string password)
		{
			return password != null && password.Length >= 8 && password.Length <= 63;
		}

		/// <summary>
		/// Returns null when ssid is missing.
		/// </summary>
		internal static Wpa2NetworkConfig Parse(string networkString)
		{
			var ssid = ReadFieldInQuotes(networkString, "ssid");
			var password = ReadFieldInQuotes(networkString, "psk") ?? ReadField(networkString, "psk");
			var isHidden = ContainsText(networkString, HiddenNetworkText);

			return ssid == null ? null : new Wpa2NetworkConfig(ssid, password, isHidden);
		}

		internal override void SerializeFields(StringBuilder builder)
		{
			builder.AppendLine("\tpsk=\"" + Password + "\"");
		}
	}
}
