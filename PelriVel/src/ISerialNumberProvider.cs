/*
 * Exposes the serial number as a string.
 */
namespace PelriVel
{
    public interface ISerialNumberProvider
    {
        string SerialNumber { get; }
    }
}
