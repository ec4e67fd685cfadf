using System.Text;

namespace PelriVel.Wifi
{
	/// <summary>
	/// A supplicant network entry using key_mgmt=NONE without a key.
	/// </summary>
	public class OpenNetworkConfig : NetworkConfig
	{
		public OpenNetworkConfig(string ssid, bool hidden)
			: base(ssid, "", WifiSecurityType.None, hidden)
		{
		}

		/// <summary>
		/// Returns null when ssid is missing.
		/// </summary>
		internal static OpenNetworkConfig Parse(string networkString)
		{
			var ssid = ReadFieldInQuotes(networkString, "ssid");
			var isHidden = ContainsText(networkString, HiddenNetworkText);

			return ssid == null ? null : new OpenNetworkConfig(ssid, isHidden);
		}

		internal override void SerializeFields(StringBuilder builder)
		{
		}
	}
}
