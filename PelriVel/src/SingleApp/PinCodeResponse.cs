/*
 * Immutable response carrying a pin code string, stored exactly as given, including null.
 */
namespace PelriVel.SingleApp
{
    public sealed class PinCodeResponse
    {
        public PinCodeResponse(string pinCode)
        {
            this.PinCode = pinCode;
        }

        public string PinCode { get; }
    }
}
