/*
 * Translates IP settings between IpSettingsConfig objects and [Match]/[Network]/[Route] key=value
 * text for the wlan0 interface and an optional VLAN interface named vlan. Parse reads that text
 * back into either the shared DHCP config or a static config, and the netmask table converts
 * between prefix lengths and dotted masks in both directions. Serialize writes the wlan0 text with
 * route metric 12, and SerializeVlanNetwork writes the vlan text with metric 11.
 * SerializeVlanNetdev declares the VLAN device itself, and Serialize adds a VLAN=vlan line when
 * VLAN is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace PelriVel.Wifi
{
	public sealed class IpSettingsConverter
	{
		/// <summary>
		/// Lists every IPv4 prefix length from 0 to 32 with its dotted mask. Both lookups scan this
		/// list and compare exact strings, so a non-contiguous or differently written mask is not
		/// found.
		/// </summary>
		private static readonly IReadOnlyList<(int, string)> _netmaskPairs = new List<(int, string)>
		{
			(32, "255.255.255.255"),
			(31, "255.255.255.254"),
			(30, "255.255.255.252"),
			(29, "255.255.255.248"),
			(28, "255.255.255.240"),
			(27, "255.255.255.224"),
			(26, "255.255.255.192"),
			(25, "255.255.255.128"),
			(24, "255.255.255.0"),
			(23, "255.255.254.0"),
			(22, "255.255.252.0"),
			(21, "255.255.248.0"),
			(20, "255.255.240.0"),
			(19, "255.255.224.0"),
			(18, "255.255.192.0"),
			(17, "255.255.128.0"),
			(16, "255.255.0.0"),
			(15, "255.254.0.0"),
			(14, "255.252.0.0"),
			(13, "255.248.0.0"),
			(12, "255.240.0.0"),
			(11, "255.224.0.0"),
			(10, "255.192.0.0"),
			(9, "255.128.0.0"),
			(8, "255.0.0.0"),
			(7, "254.0.0.0"),
			(6, "252.0.0.0"),
			(5, "248.0.0.0"),
			(4, "240.0.0.0"),
			(3, "224.0.0.0"),
			(2, "192.0.0.0"),
			(1, "128.0.0.0"),
			(0, "0.0.0.0")
		};

		private const string _dhcpLine = "DHCP=yes";
		private const string _staticLine = "DHCP=no";
		private const string _addressPrefix = "Address=";
		private const string _gatewayPrefix = "Gateway=";
		private const string _dnsPrefix = "DNS=";

		public static int GetMaskLength(string netmask)
		{
			(int Len, string Mask) maskPair = _netmaskPairs.FirstOrDefault(kvp => kvp.Item2 == netmask);

			if (maskPair == default)
			{
				throw new ArgumentException($"{netmask} netmask is invalid.");
			}

			return maskPair.Item1;
		}

		public static string GetMask(int maskLength)
		{
			(int Len, string Mask) maskPair = _netmaskPairs.FirstOrDefault(kvp => kvp.Item1 == maskLength);

			if (maskPair == default)
			{
				throw new ArgumentException(string.Format("{0} mas length is invalid.", maskLength));
			}

			return maskPair.Item2;
		}

		/// <summary>
		/// Any exception from Parse becomes false with a null config. This includes null text, an
		/// unparsable address, a missing /length or an unknown prefix length.
		/// </summary>
		public bool TryParse(string text, out IpSettingsConfig config)
		{
			try
			{
				config = Parse(text);
				return true;
			}
			catch (Exception)
			{
				config = null;
				return false;
			}
		}

		/// <summary>
		/// Uses the first line starting with Id= in any letter case, so "Id=100" gives
		/// VlanConfig(true, 100). If there is no such line or the value is not a uint, it logs a
		/// warning and returns VlanConfig.DefaultConfig.
		/// </summary>
		public VlanConfig ParseVlanSettings(string text)
		{
			var idLine = text.Split('\n')
				.FirstOrDefault(l => l.StartsWith("Id=", StringComparison.OrdinalIgnoreCase))?
				.Substring("Id=".Length);

			if (uint.TryParse(idLine, out var id))
			{
				return new VlanConfig(true, id);
			}

			Logger.Warn("Can't parse VLAN settings");
			return VlanConfig.DefaultConfig;
		}

		public IpSettingsConfig Parse(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException(nameof(text));
			}

			// Lines are trimmed and lines starting with # are dropped, so indented keys still
			// match the prefixes below.
			var lines = text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim())
				.Where(line => !line.StartsWith("#", StringComparison.Ordinal)).ToList();

			// Any DHCP=yes line wins and returns the shared DHCP instance, even if Address,
			// Gateway or DNS lines are also present.
			if (lines.Any(line => line == _dhcpLine))
			{
				return IpSettingsConfig.DhcpConfig;
			}

			IPAddress address = null;
			Netmask netmask = null;
			IPAddress gateway = null;
			var dns = new List<IPAddress>();

			// A later Address or Gateway line overwrites an earlier one, while DNS lines
			// accumulate in order.
			foreach (var line in lines)
			{
				if (line.StartsWith(_addressPrefix, StringComparison.Ordinal))
				{
					string addr = line.Substring(_addressPrefix.Length);
					string[] parts = addr.Split('/');
					address = IPAddress.Parse(parts[0]);
					netmask =  new Netmask(GetMask(int.Parse(parts[1])));
				}
				else if (line.StartsWith(_gatewayPrefix, StringComparison.Ordinal))
				{
					gateway = IPAddress.Parse(line.Substring(_gatewayPrefix.Length));
				}
				else if (line.StartsWith(_dnsPrefix, StringComparison.Ordinal))
				{
					dns.Add(IPAddress.Parse(line.Substring(_dnsPrefix.Length)));
				}
			}

			// Only the first two DNS entries are kept. Missing entries, like a missing address or
			// gateway, are passed on as null.
			var dns1 = dns.Count > 0 ? dns[0] : null;
			var dns2 = dns.Count > 1 ? dns[1] : null;
			var cfg = new StaticIpConfig(address, netmask, gateway, dns1, dns2);

			return new IpSettingsConfig(cfg);
		}

		/// <summary>
		/// Always matches wlan0. The static branch writes the address in CIDR form and puts the
		/// gateway in a default-destination [Route]. The DHCP branch asks for a MAC-based client
		/// identifier.
		/// </summary>
		public string Serialize(IpSettingsConfig config, bool isVlanEnabled)
		{
			var builder = new StringBuilder();

			builder.AppendLine("[Match]");
			builder.AppendLine("Name=wlan0");
			builder.AppendLine();

			builder.AppendLine("[Network]");

			if (config.IsStatic)
			{
				builder.AppendLine(_staticLine);

				// Throws ArgumentException when the stored mask is not in the table, for example
				// 255.0.255.0.
				var length = GetMaskLength(config.StaticIpConfig.Netmask.Value);

				builder.AppendLine(string.Format("{0}{1}/{2}", _addressPrefix, config.StaticIpConfig.Address, length));

				builder.AppendLine(string.Format("{0}{1}", _dnsPrefix, config.StaticIpConfig.Dns1));
				// A second DNS line is written only when Dns2 is set, which matches Parse
				// collecting up to two DNS lines.
				if (config.StaticIpConfig.Dns2 != null)
				{
					builder.AppendLine(string.Format("{0}{1}", _dnsPrefix, config.StaticIpConfig.Dns2));
				}

				if (isVlanEnabled)
				{
					builder.AppendLine("VLAN=vlan");
				}

				builder.AppendLine();
				builder.AppendLine("[Route]");
				builder.AppendLine(string.Format("{0}{1}", _gatewayPrefix, config.StaticIpConfig.Gateway));
				builder.AppendLine("Destination=0.0.0.0/0");
				// wlan0 routes get metric 12 while SerializeVlanNetwork uses 11. Since a lower
				// metric is preferred, the vlan default route wins when both exist.
				builder.AppendLine("Metric=12");
			}
			else
			{
				builder.AppendLine(_dhcpLine);

				if (isVlanEnabled)
				{
					builder.AppendLine("VLAN=vlan");
				}

				builder.AppendLine();
				builder.AppendLine("[DHCP]");
				builder.AppendLine("ClientIdentifier=mac");
				builder.AppendLine("RouteMetric=12");
			}

			return builder.ToString();
		}

		/// <summary>
		/// Same layout as Serialize but for the interface named vlan, tied to wlan0 through
		/// BindCarrier. It uses metric 11 and has no VLAN= line.
		/// </summary>
		public string SerializeVlanNetwork(IpSettingsConfig config)
		{
			var builder = new StringBuilder();

			builder.AppendLine("[Match]");
			builder.AppendLine("Name=vlan");
			builder.AppendLine();

			builder.AppendLine("[Network]");
			builder.AppendLine("BindCarrier=wlan0");

			if (config.IsStatic)
			{
				builder.AppendLine(_staticLine);

				var length = GetMaskLength(config.StaticIpConfig.Netmask.Value);

				builder.AppendLine(string.Format("{0}{1}/{2}", _addressPrefix, config.StaticIpConfig.Address, length));

				builder.AppendLine(string.Format("{0}{1}", _dnsPrefix, config.StaticIpConfig.Dns1));
				if (config.StaticIpConfig.Dns2 != null)
				{
					builder.AppendLine(string.Format("{0}{1}", _dnsPrefix, config.StaticIpConfig.Dns2));
				}

				builder.AppendLine();
				builder.AppendLine("[Route]");
				builder.AppendLine(string.Format("{0}{1}", _gatewayPrefix, config.StaticIpConfig.Gateway));
				builder.AppendLine("Destination=0.0.0.0/0");
				builder.AppendLine("Metric=11");
			}
			else
			{
				builder.AppendLine(_dhcpLine);

				builder.AppendLine();
				builder.AppendLine("[DHCP]");
				builder.AppendLine("ClientIdentifier=mac");
				builder.AppendLine("RouteMetric=11");
			}

			return builder.ToString();
		}

		public string SerializeVlanNetdev(VlanConfig config)
		{
			// Rejects a disabled config because the output always declares a VLAN device. For
			// example, Id 100 produces an [VLAN] section with Id=100, the line ParseVlanSettings
			// reads back.
			if (!config.IsEnabled)
			{
				throw new ArgumentException("Can't serialize VLAN settings while VLAN is disabled");
			}

			var builder = new StringBuilder();

			builder.AppendLine("[NetDev]");
			builder.AppendLine("Name=vlan");
			builder.AppendLine("Kind=vlan");

			builder.AppendLine();
			builder.AppendLine("[VLAN]");
			builder.AppendLine(string.Format("Id={0}", config.Id));

			return builder.ToString();
		}
	}
}
