/*
 * Webpage RSA key handling: generate keys, read a key, inject it into JavaScript code, and give
 * the script key path.
 */
namespace PelriVel.Webpage
{
    public interface IRsaKeyManager
    {
        void UpdateWebpageKey();
        void GenerateKeys();
        string ReadKey();
        string InjectKeyToJsFile(string jsCode, string key);
        string GetJsKeyPath();
    }
}
