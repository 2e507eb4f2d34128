/*
 * Protects and unprotects bytes with Windows DPAPI in current-user scope, using this class's full
 * type name as extra entropy. Only that user, with the same entropy, can unprotect them.
 */
using System.Text;
using System.Security.Cryptography;


namespace LicenseManagerCryptoLib.CryptoProviders
{
    internal class LMDPAPICryptoProvider
    {
        public static byte[] Encrypt(byte[] dataToEncrypt)
        {
            return ProtectedData.Protect(dataToEncrypt, Encoding.UTF8.GetBytes(typeof(LMDPAPICryptoProvider).FullName), DataProtectionScope.CurrentUser);
        }
        public static byte[] Decrypt(byte[] dataToDecrypt)
        {
            return ProtectedData.Unprotect(dataToDecrypt, Encoding.UTF8.GetBytes(typeof(LMDPAPICryptoProvider).FullName), DataProtectionScope.CurrentUser);
        }
    }
}
