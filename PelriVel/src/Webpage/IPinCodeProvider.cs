/*
 * Exposes the webpage PIN code as a read-only string.
 */
namespace PelriVel.Webpage
{
    public interface IPinCodeProvider
    {
        string WebpageCode { get; }
    }
}
