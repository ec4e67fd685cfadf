/*
 * Generates RSA keys of the given key size.
 */
namespace PelriVel.Webpage
{
    public interface IRsaKeyGenerator
    {
        void GenerateKeys(int keySize);
    }
}
