/*
 * Wraps the DPAPI provider for strings. Encrypt protects the UTF-8 bytes and returns them as
 * Base64, and Decrypt reverses both steps, throwing on input that is not valid Base64.
 */
using System;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using LicenseManagerCryptoLib.CryptoProviders;


namespace LicenseManagerCryptoLib
{
    public class GaldaLorLMSCryptoFunc
    {
        public static string Encrypt(string dataToEncrypt)
        {
            return Convert.ToBase64String(LMDPAPICryptoProvider.Encrypt(Encoding.UTF8.GetBytes(dataToEncrypt)));
        }
        public static string Decrypt(string dataToDecrypt)
        {
            byte[] data = LMDPAPICryptoProvider.Decrypt(Convert.FromBase64String(dataToDecrypt));
            return Encoding.UTF8.GetString(data);
        }
    }
}
