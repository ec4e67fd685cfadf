/*
 * Filters a Wi-Fi manager's saved and visible networks by hiding one fixed SSID from user-facing
 * lists, and looks up a saved network by its SSID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelriVel.Wifi
{
	public static class WifiManagerExtensions
	{
		public static IEnumerable<INetworkConfig> GetKnownUserNetworks(this IWifiManager manager)
		{
			if (manager == null)
			{
				throw new ArgumentNullException(nameof(manager));
			}

			return manager.Config.NetworkConfigs.Where(c => c.Ssid != "hcdfskjdfdfshkuid");
		}

		public static IEnumerable<string> GetAvailableUserNetworkNames(this IWifiManager manager)
		{
			if (manager == null)
			{
				throw new ArgumentNullException(nameof(manager));
			}

			return manager.GetAvailableNetworkNames().Where(ssid => ssid != "hcdfskjdfdfshkuid");
		}

		public static INetworkConfig GetSavedNetwork(this IWifiManager manager, string networkSsid)
		{
			// Unlike the other two methods, a null manager, config or list yields null instead of
			// throwing. Matching is ordinal and case-sensitive, and with duplicate SSIDs the first
			// match wins.
			return manager?.Config?.NetworkConfigs?.FirstOrDefault(c => c.Ssid == networkSsid);
		}
	}
}
