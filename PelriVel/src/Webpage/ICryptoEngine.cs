/*
 * Adds string encryption to the decrypt-only IDecryptEngine contract.
 */
namespace PelriVel.Webpage
{
    public interface ICryptoEngine : IDecryptEngine
    {
        string Encrypt(string text);
    }
}
