using System;
using System.Net;

namespace PelriVel.Wifi
{
	/// <summary>
	/// Static address settings; Dns2 is optional.
	/// </summary>
	public sealed class StaticIpConfig : IEquatable<StaticIpConfig>
	{
		public IPAddress Address { get; }
		public Netmask Netmask { get; }
		public IPAddress Gateway { get; }
		public IPAddress Dns1 { get; }
		public IPAddress Dns2 { get; }

		/// <summary>
		/// No argument is checked; dns2 may be null.
		/// </summary>
		public StaticIpConfig(IPAddress address, Netmask netmask, IPAddress gateway, IPAddress dns1, IPAddress dns2)
		{
			Address = address;
			Netmask = netmask;
			Gateway = gateway;
			Dns1 = dns1;
			Dns2 = dns2;
		}

		/// <summary>
		/// Two configs are equal when all five fields match by object.Equals, so two null Dns2
		/// values match.
		/// </summary>
		public bool Equals(StaticIpConfig other)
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

			// Requires the exact same runtime type, which keeps this consistent with
			// Equals(StaticIpConfig).
			return GetType() == obj.GetType() && EqualsInternal(this, (StaticIpConfig)obj);
		}

		/// <summary>
		/// Null fields hash as 0. Multiplying by 397 before each XOR makes field order matter, so
		/// swapping Dns1 and Dns2 usually changes the hash.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hash = Address == null ? 0 : Address.GetHashCode();
				hash = hash * 397 ^ (Netmask == null ? 0 : Netmask.GetHashCode());
				hash = hash * 397 ^ (Gateway == null ? 0 : Gateway.GetHashCode());
				hash = hash * 397 ^ (Dns1 == null ? 0 : Dns1.GetHashCode());
				hash = hash * 397 ^ (Dns2 == null ? 0 : Dns2.GetHashCode());
				return hash;
			}
		}

		private static bool EqualsInternal(StaticIpConfig left, StaticIpConfig right)
		{
			return object.Equals(left.Address, right.Address) &&
				object.Equals(left.Netmask, right.Netmask) &&
				object.Equals(left.Gateway, right.Gateway) &&
				object.Equals(left.Dns1, right.Dns1) &&
				object.Equals(left.Dns2, right.Dns2);
		}
	}
}
