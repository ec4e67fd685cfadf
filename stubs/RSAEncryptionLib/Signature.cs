// Stand-in for the RSAEncryptionLib library (not served), written from its callers (CyvoLin):
// RSA keys in .NET XML form, "public decryption" (recovering what the private key signed) and
// the check of a media file's signature, over System.Security.Cryptography.
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace RSAEncryptionLib
{
    public class Signature
    {
        public MyRsa myRsa = new MyRsa();

        public void LoadPublicKey(string FileXml)
        {
            myRsa.Rsa.FromXmlString(File.ReadAllText(FileXml));
            myRsa.KeyLoaded = true;
        }

        public void LoadPrivateKey(string FileXml)
        {
            myRsa.Rsa.FromXmlString(File.ReadAllText(FileXml));
            myRsa.KeyLoaded = true;
        }

        /// <summary>
        /// A signed media file ends with a signature block as long as the key's modulus; the block,
        /// decrypted with the public key, is the MD5 of the rest of the file followed by the
        /// client id. False when no key is loaded or the block does not match.
        /// </summary>
        public bool PublicDecryptionFile(string File1, string ClientID)
        {
            try
            {
                if (!myRsa.KeyLoaded)
                {
                    return false;
                }
                int Size = myRsa.Rsa.KeySize / 8;
                byte[] Data = File.ReadAllBytes(File1);
                if (Data.Length <= Size)
                {
                    return false;
                }
                byte[] Block = new byte[Size];
                Array.Copy(Data, Data.Length - Size, Block, 0, Size);
                byte[] Hash;
                using (MD5 md5 = MD5.Create())
                {
                    md5.TransformBlock(Data, 0, Data.Length - Size, null, 0);
                    byte[] Client = Encoding.UTF8.GetBytes(ClientID ?? "");
                    md5.TransformFinalBlock(Client, 0, Client.Length);
                    Hash = md5.Hash;
                }
                return Hash.SequenceEqual(myRsa.PublicDecryption(Block));
            }
            catch
            {
                return false;
            }
        }
    }

    public class MyRsa
    {
        public RSACryptoServiceProvider Rsa = new RSACryptoServiceProvider();
        public bool KeyLoaded = false;

        /// <summary>
        /// Raw RSA with the public exponent, then the PKCS#1 type 1 padding (00 01 FF .. FF 00)
        /// is removed.
        /// </summary>
        public byte[] PublicDecryption(byte[] Data)
        {
            RSAParameters Key = Rsa.ExportParameters(false);
            BigInteger Modulus = FromBigEndian(Key.Modulus);
            BigInteger Exponent = FromBigEndian(Key.Exponent);
            byte[] Plain = BigInteger.ModPow(FromBigEndian(Data), Exponent, Modulus).ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
            if (Plain.Length < 2 || Plain[0] != 0x01)
            {
                throw new CryptographicException("Bad padding");
            }
            int Start = Array.IndexOf(Plain, (byte)0x00, 1);
            if (Start < 0)
            {
                throw new CryptographicException("Bad padding");
            }
            return Plain.Skip(Start + 1).ToArray();
        }

        private static BigInteger FromBigEndian(byte[] Data)
        {
            return new BigInteger(Data.Reverse().Concat(new byte[] { 0 }).ToArray());
        }
    }
}
