/*
 * Token handler that can also clear its PIN codes.
 */
namespace PelriVel.Webpage
{
    public interface IPinCodeHandler : ITokenHandler
    {
        void ClearPinCodes();
    }
}
