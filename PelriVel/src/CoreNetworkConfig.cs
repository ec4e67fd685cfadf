using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;

using Equals.Fody;

using PelriVel.Wifi;

namespace PelriVel
{
    [AddEquals]
    public sealed class CoreNetworkConfig : IEquatable<CoreNetworkConfig>
    {
        public string Ssid { get; }

        public string Password { get; }

        /// <summary>
        ///     Тип wifi-сети, кодируется одним из следующих форматов:
        ///     1. WifiSecurityType_Z, где:
        ///     WifiSecurityType - числовой индекс типа безопасности сети;
        ///     Z - сеть является видимой (Z = 0) или скрытой (Z = 1).
        ///     2. WifiSecurityType, где:
        ///     WifiSecurityType - числовой индекс типа безопасности видимой сети.
        /// </summary>
        public string WifiType { get; }

        public CoreNetworkConfig(string ssid, string password, string wifiType)
        {
            Ssid = ssid;
            Password = password;
            WifiType = wifiType;
        }

        public static CoreNetworkConfig FromNetworkConfig(INetworkConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            var wifiType = GetWifiType(config.SecurityType, config.Hidden);
            return new CoreNetworkConfig(config.Ssid, config.Password, wifiType);
        }

        public INetworkConfig ToNetworkConfig()
        {
            // WifiType must be non-null and numeric, or this throws.
            var (securityType, hidden) = ParseWifiType(WifiType);
            return NetworkConfig.Create(Ssid, Password, securityType, hidden);
        }

        /// <summary>
        /// Visible networks get only the index, e.g. "3"; hidden ones get a suffix, e.g. "3_1".
        /// </summary>
        public static string GetWifiType(WifiSecurityType securityType, bool hidden)
        {
            var index = (int) securityType;
            return hidden ? $"{index}_1" : index.ToString();
        }

        public static (WifiSecurityType securityType, bool hidden) ParseWifiType(string wifiType)
        {
            if (wifiType == null)
            {
                throw new ArgumentNullException(nameof(wifiType));
            }

            // Any suffix other than 1 is read as visible; a non-numeric part throws
            // FormatException.
            if (wifiType.Contains("_"))
            {
                var splitted = wifiType.Split('_');
                // The cast never checks range, so an unknown index yields an undefined enum value.
                var securityType = (WifiSecurityType) int.Parse(splitted[0]);
                var hidden = int.Parse(splitted[1]) == 1;

                return (securityType, hidden);
            }
            else
            {
                var securityType = (WifiSecurityType) int.Parse(wifiType);
                var hidden = false;

                return (securityType, hidden);
            }
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(CoreNetworkConfig left, CoreNetworkConfig right)
        {
            if (!Equals(left.Ssid, right.Ssid)) return false;
            if (!Equals(left.Password, right.Password)) return false;
            if (!Equals(left.WifiType, right.WifiType)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(CoreNetworkConfig other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return EqualsInternal(this, other);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && EqualsInternal(this, (CoreNetworkConfig)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = (hash * 397) ^ (Ssid?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (Password?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (WifiType?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
