/*
 * A lazily created single instance that stores an HMAC key string and computes Base64 HMAC-SHA1
 * digests of UTF-8 text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace LicenseManagerCryptoLib
{
    public class LMHmacHash
    {
        private static volatile LMHmacHash _instance;
        private static readonly object SyncRoot = new object();

        public static LMHmacHash Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new LMHmacHash();
                        }
                    }
                }
                return _instance;
            }
        }

        private string hashKey = "<HMAC_KEY_PLACEHOLDER>";
        public string GetHashKey()
        {
            return hashKey;
        }
        /// <summary>
        /// Uses only the key passed in, not the stored one. Both strings are UTF-8 encoded, and the
        /// 20-byte SHA-1 digest always becomes 28 Base64 characters.
        /// </summary>
        public string GetHashValue(string key, string sourceString)
        {
            HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(sourceString)));
        }
    }
}
