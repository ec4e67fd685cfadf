/*
 * Wraps an optional static IP configuration, where a null StaticIpConfig means DHCP, and the
 * shared DhcpConfig instance represents that case. Equality compares the wrapped StaticIpConfig
 * through object.Equals, so two separate DHCP instances are equal.
 */
using System;

namespace PelriVel.Wifi
{
	public sealed class IpSettingsConfig : IEquatable<IpSettingsConfig>
	{
		public static readonly IpSettingsConfig DhcpConfig = new IpSettingsConfig(null);

		public bool IsStatic => StaticIpConfig != null;
		public StaticIpConfig StaticIpConfig { get; }

		public IpSettingsConfig(StaticIpConfig staticIpConfig)
		{
			StaticIpConfig = staticIpConfig;
		}

		public static IpSettingsConfig StaticIpSettings(StaticIpConfig config)
		{
			return new IpSettingsConfig(config);
		}

		public bool Equals(IpSettingsConfig other)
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

			return GetType() == obj.GetType() && EqualsInternal(this, (IpSettingsConfig)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// IsStatic follows directly from whether StaticIpConfig is null, so hashing both
				// terms stays consistent with EqualsInternal.
				var hash = IsStatic.GetHashCode();
				hash = hash * 397 ^ (StaticIpConfig == null ? 0 : StaticIpConfig.GetHashCode());
				return hash;
			}
		}

		private static bool EqualsInternal(IpSettingsConfig left, IpSettingsConfig right)
		{
			return left.IsStatic == right.IsStatic &&
				object.Equals(left.StaticIpConfig, right.StaticIpConfig);
		}
	}
}
