/*
 * Decrypts encoded strings and offers RecreateEngine to recreate its engine.
 */
namespace PelriVel.Webpage
{
    public interface IDecryptEngine
    {
        string Decrypt(string encodedString);
        void RecreateEngine();
    }
}
