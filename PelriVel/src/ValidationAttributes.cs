/*
 * Custom validation attributes for text and numbers: IPv4 addresses, netmasks, non-empty text,
 * URIs, host-and-port strings, hex colours and port numbers. Some attributes also expose a static
 * `IsValid` so other types can run the same check without an attribute. `Netmask` and
 * `RelativeUri` call these in their constructors, and `PlatformUriStringAttribute` reuses the URI
 * check.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;

namespace PelriVel
{
    /// <summary>
    /// Requires a string that `IPAddress` parses and that has exactly three dots. This rules out
    /// short forms such as "10.1" and IPv6 text; non-strings and null fail.
    /// </summary>
    public sealed class IpStringAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value is string ipString
                && IPAddress.TryParse(ipString, out var _)
                && ipString.Count(c => c == '.') == 3)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Same test as `IpString`, except that null or empty text is also accepted; a value that is
    /// not a string still fails.
    /// </summary>
    public sealed class IpStringOrEmptyAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value is string ipString
                && (string.IsNullOrEmpty(ipString)
                    || (IPAddress.TryParse(ipString, out var _) && ipString.Count(c => c == '.') == 3)))
            {
                return true;
            }
            return false;
        }
    }

    public sealed class NetmaskStringAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value is string netmask)
            {
                return IsValid(netmask);
            }
            return false;
        }

        /// <summary>
        /// Requires dotted four-part form like `IpString`, then checks that the set bits of the
        /// mask form one unbroken run from the top.
        /// </summary>
        public static bool IsValid(string netmask)
        {
            if (IPAddress.TryParse(netmask, out var ipAddress)
                && netmask.Count(c => c == '.') == 3)
            {
                // Converted to host order so that the bit test below reads the octets from the
                // first down.
                var mask = IPAddress.NetworkToHostOrder(ipAddress.Address);

                if (mask == 0) // "0.0.0.0"
                {
                    return true;
                }

                // check if mask looks like this: 11111111.11111111.11111000.00000000
                return (mask & ~mask >> 1) == 0;
            }

            return false;
        }
    }

    /// <summary>
    /// Only a string with at least one character passes; null or non-strings fail.
    /// </summary>
    public sealed class NonEmptyStringAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value is string str)
            {
                return !string.IsNullOrEmpty(str);
            }
            return false;
        }
    }

    /// <summary>
    /// Stricter than `NonEmptyString`: text of only spaces or tabs also fails.
    /// </summary>
    public sealed class NonEmptyVisibleStringAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value is string str)
            {
                return !string.IsNullOrWhiteSpace(str);
            }
            return false;
        }
    }

    public sealed class UriStringAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return value is string uri && IsValid(uri);
        }

        public static bool IsValid(string uri)
        {
            return Uri.IsWellFormedUriString(uri, UriKind.RelativeOrAbsolute);
        }
    }

    public sealed class PlatformUriStringAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return value is string uri && UriStringAttribute.IsValid(uri) && !uri.EndsWith("/", StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Accepts a host, or "host:port", without a scheme.
    /// </summary>
    public sealed class UriPortAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (!(value is string port))
            {
                return false;
            }
            // Any text with an http or https prefix fails before the colon is examined.
            if (port.StartsWith("http://", StringComparison.Ordinal) || port.StartsWith("https://", StringComparison.Ordinal))
            {
                return false;
            }
            if (port.Contains(':'))
            {
                var split = port.Split(':');

                // More than one colon, as in "a:b:c", fails.
                if (split.Length != 2)
                {
                    return false;
                }

                var host = split[0];
                var hostPort = split[1];

                // The host must be a well-formed relative URI, and the part after the colon must
                // parse as an int.
                return Uri.IsWellFormedUriString(host, UriKind.Relative) && int.TryParse(hostPort, out var _);
            }
            return Uri.IsWellFormedUriString(port, UriKind.Relative);
        }
    }

    /// <summary>
    /// Exactly six hex digits with no '#', so "FFA500" passes and "#FFA500" fails on its length.
    /// </summary>
    public sealed class ColorStringAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return value is string hexcolor && hexcolor.Length is 6 && hexcolor.All(Uri.IsHexDigit);
        }
    }

    public sealed class PortAttribute : ValidationAttribute
    {
        private const int maxPortNumber = 65535;

        public override bool IsValid(object value)
        {
            return value is int port && IsValid(port);
        }

        /// <summary>
        /// Valid ports are 1 to 65535 inclusive; 0 is rejected. Only an `int` value is accepted
        /// through the attribute.
        /// </summary>
        public static bool IsValid(int port)
        {
            return port >= 1 && port <= maxPortNumber;
        }

        /// <summary>
        /// Ignores the property name and always returns the same fixed text.
        /// </summary>
        public override string FormatErrorMessage(string name)
        {
            return "Port value is out of range";
        }
    }
}
