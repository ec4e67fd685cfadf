/*
 * Checks login tokens against every non-empty webpage code seen from the pin code provider since
 * the last ClearPinCodes, and re-reads the provider on each check. While no code has been seen,
 * the only valid token is a default derived from the serial number.
 */
using PelriVel;
using PelriVel.Webpage;
using System.Collections.Immutable;

namespace SettingsWebServer
{
    public class PinCodeHandler : IPinCodeHandler
    {
        public ISerialNumberProvider SerialNumberProvider { get; }
        public IPinCodeProvider PinCodeProvider { get; }
        private ImmutableHashSet<string> _pinCodes;

        public PinCodeHandler(ISerialNumberProvider serialNumberProvider, IPinCodeProvider pinCodeProvider)
        {
            SerialNumberProvider = serialNumberProvider;
            PinCodeProvider = pinCodeProvider;

            _pinCodes = ImmutableHashSet<string>.Empty;
            UpdatePinCodes();
        }

        /// <summary>
        /// Uses the last four characters of the serial number, or a fixed code when the serial is
        /// null or empty.
        /// </summary>
        private string GetDefaultPinCode()
        {
            if (string.IsNullOrEmpty(SerialNumberProvider.SerialNumber))
            {
                return "1234";
            }
            else
            {
                return SerialNumberProvider.SerialNumber.Substring(SerialNumberProvider.SerialNumber.Length - 4);
            }
        }

        private void UpdatePinCodes()
        {
            if (string.IsNullOrEmpty(PinCodeProvider.WebpageCode))
            {
                return;
            }
            // Codes accumulate: when the provider's code changes, the new code is added beside the
            // earlier ones, which stay valid.
            _pinCodes = _pinCodes.Add(PinCodeProvider.WebpageCode);
        }

        public bool IsValid(string token)
        {
            UpdatePinCodes();
            if (_pinCodes.Count == 0)
            {
                return token == GetDefaultPinCode();
            }
            else
            {
                return _pinCodes.Contains(token);
            }
        }

        public void ClearPinCodes()
        {
            _pinCodes = ImmutableHashSet<string>.Empty;
        }
    }
}
