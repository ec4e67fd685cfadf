using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// Encrypt and InternalDecrypt must derive the key and IV the same way, or nothing decrypts.
/// </summary>
public class Cryptography
{
    public byte[] Encrypt(byte[] data, string password)
    {
        Rijndael rijndael = Rijndael.Create();

        // The key depends only on the password (null salt), so one password always yields the same
        // 16-byte key.
        byte[] key = new PasswordDeriveBytes(password, null).GetBytes(16);

        ICryptoTransform encryptor = rijndael.CreateEncryptor(key, new byte[16]);

        MemoryStream ms = new MemoryStream();
        CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);

        cs.Write(data, 0, data.Length);
        cs.FlushFinalBlock();

        return ms.ToArray();
    }

    public string Encrypt(string data, string password)
    {
        return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(data), password));
    }

    public byte[] Decrypt(byte[] data, string password)
    {
        BinaryReader br = new BinaryReader(InternalDecrypt(data, password));
        // The padded ciphertext is never shorter than the plaintext, so asking for data.Length
        // bytes reads to the end of the stream.
        return br.ReadBytes(data.Length);
    }

    public string Decrypt(string data, string password)
    {
        return new StreamReader(InternalDecrypt(Convert.FromBase64String(data), password)).ReadToEnd();
    }

    private CryptoStream InternalDecrypt(byte[] data, string password)
    {
        Rijndael rijndael = Rijndael.Create();

        byte[] key = new PasswordDeriveBytes(password, null).GetBytes(16);

        ICryptoTransform decryptor = rijndael.CreateDecryptor(key, new byte[16]);

        return new CryptoStream(new MemoryStream(data), decryptor, CryptoStreamMode.Read);
    }
}
