/*
 * Converts between device and Wi-Fi values and the strings and fields used by the settings web
 * pages. The security-type and EAP-method pairs are inverses over the private string constants,
 * and each parser logs unknown text and falls back to a default value. GetHardwareStatus builds
 * the fixed list of hardware status rows from error codes and per-ray errors, using the two
 * formatters at the end. DecodeRequest replaces an encrypted request body with its decrypted text
 * before later reading, and GetRouteKey turns a request into a method-and-path key with the query
 * removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SettingsWebServer
{
    public static class Utils
    {
        private const string Wpa2  = "WPA2";
        private const string None  = "OS";
        private const string Wep   = "WEP";
        private const string Eap   = "802";
        private const string Peap  = "PEAP";
        private const string Tls   = "TLS";
        private const string TunneledTls = "TTLS";
        private const string Pwd = "PWD";

        public static string GetWebpageDeviceType(PelriVel.DeviceType deviceType, PelriVel.DeviceModel deviceModel)
        {
            // A Solo reports "Ultra Bright" only for model MS_L_UB, and any other Solo reports
            // "Solo". Box maps to "MasterBox", and every other type gets a generic label.
            return deviceType switch
            {
                PelriVel.DeviceType.Solo => deviceModel == PelriVel.DeviceModel.MS_L_UB ? "Ultra Bright" : "Solo",
                PelriVel.DeviceType.Box => "MasterBox",
                _ => "Welneren Device",
            };
        }

        public static bool TryParseEapMethod(string text, out PelriVel.Wifi.WifiEapMethod method)
        {
            // The strings must match exactly, including case. A null or unknown text goes to the
            // default branch.
            switch (text)
            {
                case Peap:
                    method = PelriVel.Wifi.WifiEapMethod.Peap;
                    break;
                case Tls:
                    method = PelriVel.Wifi.WifiEapMethod.Tls;
                    break;
                case TunneledTls:
                    method = PelriVel.Wifi.WifiEapMethod.TunneledTls;
                    break;
                case Pwd:
                    method = PelriVel.Wifi.WifiEapMethod.Pwd;
                    break;
                // An unknown method is logged and returns false, but the out value is still set to
                // Peap, so callers must check the return value instead of the method.
                default:
                    PelriVel.Logger.Error("Unknown EAP method: " + text);
                    method = PelriVel.Wifi.WifiEapMethod.Peap;
                    return false;
            }
            return true;
        }

        public static string EapMethodToString(PelriVel.Wifi.WifiEapMethod method)
        {
            switch (method)
            {
                case PelriVel.Wifi.WifiEapMethod.Peap:
                    return Peap;
                case PelriVel.Wifi.WifiEapMethod.Tls:
                    return Tls;
                case PelriVel.Wifi.WifiEapMethod.TunneledTls:
                    return TunneledTls;
                case PelriVel.Wifi.WifiEapMethod.Pwd:
                    return Pwd;
            }

            // This is reached only for enum values not listed above, such as a value produced by
            // casting an undefined number.
            throw new ArgumentOutOfRangeException(string.Format("Unknown {0} value: {1}", nameof(PelriVel.Wifi.WifiEapMethod), method));
        }

        public static bool TryParseSecurityType(string text, out PelriVel.Wifi.WifiSecurityType type)
        {
            switch (text)
            {
                case Wpa2:
                    type = PelriVel.Wifi.WifiSecurityType.Wpa2;
                    break;
                case None:
                    type = PelriVel.Wifi.WifiSecurityType.None;
                    break;
                case Wep:
                    type = PelriVel.Wifi.WifiSecurityType.Wep;
                    break;
                case Eap:
                    type = PelriVel.Wifi.WifiSecurityType.Eap;
                    break;
                // An unknown type is logged and reported as false, with None in the out value as a
                // placeholder.
                default:
                    PelriVel.Logger.Error("Unknown Wifi security type: " + text);
                    type = PelriVel.Wifi.WifiSecurityType.None;
                    return false;
            }
            return true;
        }

        public static string SecurityTypeToString(PelriVel.Wifi.WifiSecurityType type)
        {
            switch (type)
            {
                case PelriVel.Wifi.WifiSecurityType.None:
                    return None;
                case PelriVel.Wifi.WifiSecurityType.Wep:
                    return Wep;
                case PelriVel.Wifi.WifiSecurityType.Wpa2:
                    return Wpa2;
                case PelriVel.Wifi.WifiSecurityType.Eap:
                    return Eap;
            }

            throw new ArgumentOutOfRangeException(string.Format("Unknown {0} value: {1}", nameof(PelriVel.Wifi.WifiSecurityType), type));
        }

        public static IReadOnlyList<PelriVel.Webpage.DeviceInfoField> GetHardwareStatus(
            IReadOnlyList<PelriVel.CoreHardwareErrorCode> hardwareErrors,
            IReadOnlyList<PelriVel.RayError> rayErrors)
        {
            // Plain rows show "error" or "Ok" and are marked as errors only when their code is in
            // hardwareErrors.
            PelriVel.Webpage.DeviceInfoField CreateErrorField(string name, PelriVel.CoreHardwareErrorCode code)
            {
                var hasError = hardwareErrors.Contains(code);
                var fieldType = hasError ? PelriVel.Webpage.InfoPageFieldType.Error : PelriVel.Webpage.InfoPageFieldType.Info;
                return new PelriVel.Webpage.DeviceInfoField(name, FormatErrorStatus(hasError), fieldType);
            }

            // The row type comes from hardwareErrors, while the text comes from the first RayError
            // with the same code. These two sources are checked separately, so a code with no
            // matching RayError shows "Ok" text even when the row is typed as an error.
            PelriVel.Webpage.DeviceInfoField CreateRayErrorField(string name, PelriVel.CoreHardwareErrorCode code)
            {
                var fieldType = hardwareErrors.Contains(code) ? PelriVel.Webpage.InfoPageFieldType.Error : PelriVel.Webpage.InfoPageFieldType.Info;
                var rayError = rayErrors.FirstOrDefault(r => r.Code == code);
                return new PelriVel.Webpage.DeviceInfoField(name, FormatRayErrorStatus(rayError), fieldType);
            }

            // The rows always come in this fixed order of five: JTAG, I2C, 3V, 5V, Rays.
            return new[]
            {
                CreateErrorField("JTAG", PelriVel.CoreHardwareErrorCode.ErrorJtag),
                CreateErrorField("I2C", PelriVel.CoreHardwareErrorCode.ErrorI2C),
                CreateRayErrorField("3V", PelriVel.CoreHardwareErrorCode.Error3vDropped),
                CreateRayErrorField("5V", PelriVel.CoreHardwareErrorCode.Error5vDropped),
                CreateRayErrorField("Rays", PelriVel.CoreHardwareErrorCode.ErrorRayBreaked),
            };
        }

        public static PelriVel.Webpage.WebpageDeviceMode GetWebpageDeviceMode(PelriVel.DeviceMode deviceMode)
        {
            if (deviceMode == PelriVel.DeviceMode.Crm || deviceMode == PelriVel.DeviceMode.Player)
            {
                // The mode is cast by numeric value, so Crm and Player must have the same values
                // in both enums.
                return (PelriVel.Webpage.WebpageDeviceMode)deviceMode;
            }
            else
            {
                // Other modes are logged only at debug level and shown as Crm.
                PelriVel.Logger.Debug($"Unsupported device mode: {deviceMode}");
                return PelriVel.Webpage.WebpageDeviceMode.Crm;
            }
        }


        public static void DecodeRequest(PelriVel.WebServer.WebRequest request)
        {
            var token = request.SessionToken;
            // The whole body is read as a string and decrypted with the session's crypto engine,
            // so this must run before anything deserializes the body. The content stream is
            // replaced with the UTF-8 plaintext.
            var decoded = token.SessionCryptoEngine.Decrypt(PelriVel.Utilities.AsString(request.Content));
            request.Content = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(decoded));
        }

        public static string GetRouteKey(PelriVel.WebServer.WebRequest request)
        {
            // Query parameters are parsed but discarded, so requests that differ only in their
            // query get the same key.
            var (pageRoute, queryParams) = PelriVel.WebServer.RouteParser.ParseRoute(request.Route);
            return PelriVel.WebServer.RouteParser.GetRouteKey(request.Method, pageRoute);
        }

        internal static string FormatErrorStatus(bool isError) => isError ? "error" : "Ok";

        internal static string FormatRayErrorStatus(PelriVel.RayError? error)
        {
            if (error == null) return "Ok";
            // Ray indices are zero-based and are shown one-based. For example, indices [2] give "3
            // error", and [0, 2] give "1, 3 error".
            var rayNums = error.RayIndices.Select(i => i + 1).ToList();

            if (error.RayIndices.Count == 1)
            {
                return $"{rayNums[0]} error";
            }

            // An empty index list reaches this join as well and gives only the " error" suffix.
            var joinedRays = string.Join(", ", rayNums);
            return joinedRays + " error";
        }
    }
}
