using System.IO;
using System.Security.Cryptography;

namespace CyvoLin
{
    /// <summary>
    /// AES-128 of the RS485 bus frames; the key is made on each start and passed to the devices.
    /// </summary>
    public class CryptographyPI
    {
        public static byte[] GenerateKEY()
        {
            // A 16-byte key selects AES-128.
            byte[] Key = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(Key);
            }
            return Key;
        }

        public byte[] EncryptAES(byte[] Data, byte[] Key)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Key, new byte[16]))
            {
                return encryptor.TransformFinalBlock(Data, 0, Data.Length);
            }
        }

        public byte[] DecryptAES(byte[] Data, byte[] Key)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, new byte[16]))
            {
                // Bad padding, such as from a wrong key, throws CryptographicException.
                return decryptor.TransformFinalBlock(Data, 0, Data.Length);
            }
        }
    }
}
