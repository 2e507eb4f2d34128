/*
 * Encrypts and decrypts byte arrays with AES in CBC mode with PKCS7 padding, using a key and IV
 * supplied by the caller. The two methods mirror each other. Each sets up a fresh provider and
 * writes the whole input through a write-mode CryptoStream into memory, so Decrypt needs the same
 * key and IV that Encrypt used.
 */
using System.IO;
using System.Security.Cryptography;


namespace LicenseManagerCryptoLib.CryptoProviders
{
    internal class LMAESCryptoProvider
    {
        public static byte[] Encrypt(byte[] dataToEncrypt, byte[] key, byte[] iv)
        {
            using (AesCryptoServiceProvider AES = new AesCryptoServiceProvider())
            {
                AES.Mode = CipherMode.CBC;
                AES.Padding = PaddingMode.PKCS7;
                AES.Key = key;
                AES.IV = iv;

                using (MemoryStream memStream = new MemoryStream())
                {
                    var crypStream = new CryptoStream(memStream, AES.CreateEncryptor(), CryptoStreamMode.Write);
                    crypStream.Write(dataToEncrypt, 0, dataToEncrypt.Length);
                    // FlushFinalBlock emits the last padded block, so 20 input bytes come out as
                    // 32; without it only the first full 16-byte block would reach the stream.
                    crypStream.FlushFinalBlock();
                    return memStream.ToArray();
                }
            }
        }
        public static byte[] Decrypt(byte[] dataToDecrypt, byte[] key, byte[] iv)
        {
            using (AesCryptoServiceProvider AES = new AesCryptoServiceProvider())
            {
                AES.Mode = CipherMode.CBC;
                AES.Padding = PaddingMode.PKCS7;
                AES.Key = key;
                AES.IV = iv;
            
                using (MemoryStream memStream = new MemoryStream())
                {
                    var crypStream = new CryptoStream(memStream, AES.CreateDecryptor(), CryptoStreamMode.Write);
                    crypStream.Write(dataToDecrypt, 0, dataToDecrypt.Length);
                    // Here the flush checks and removes the PKCS7 padding, so a padding mismatch
                    // throws a CryptographicException at this point.
                    crypStream.FlushFinalBlock();
                    return memStream.ToArray();
                }
            }
        }
    }
}
