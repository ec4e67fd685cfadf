using System;
using System.Linq;
using System.Text;

namespace PelriVel.Wifi
{
	/// <summary>
	/// A supplicant network entry with a WEP key in wep_key0: quoted when given as 5 or 13
	/// characters, bare when given as 10 or 26 hex digits.
	/// </summary>
	public class WepNetworkConfig : NetworkConfig
	{
		public WepNetworkConfig(string ssid, string password, bool hidden)
			: base(ssid, password, WifiSecurityType.Wep, hidden)
		{
		}

		public static bool IsCorrectPassword(string password)
		{
			if (password == null)
			{
				return false;
			}

			return password.Length == 5 || password.Length == 13 || (IsHexKey(password));
		}

		private static bool IsHexKey(string password)
		{
			return (password.Length == 10 || password.Length == 26) && password.All(Uri.IsHexDigit);
		}

		/// <summary>
		/// Returns null when ssid is missing.
		/// </summary>
		internal static WepNetworkConfig Parse(string networkString)
		{
			var ssid = ReadFieldInQuotes(networkString, "ssid");
			var password = ReadFieldInQuotes(networkString, "wep_key0") ?? ReadField(networkString, "wep_key0");
			var isHidden = ContainsText(networkString, HiddenNetworkText);

			return ssid == null ? null : new WepNetworkConfig(ssid, password, isHidden);
		}

		internal override void SerializeFields(StringBuilder builder)
		{
			builder.AppendLine(IsHexKey(Password) ? "\twep_key0=" + Password : "\twep_key0=\"" + Password + "\"");
			builder.AppendLine("\twep_tx_keyidx=0");
		}
	}
}
