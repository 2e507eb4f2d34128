/*
 * Provides one lazily created instance that encrypts and decrypts strings with a single DES
 * algorithm object kept for its lifetime. Both directions turn the stored Key string into bytes
 * through GetLegalKey. Those bytes are assigned as both Key and IV before a transform is created,
 * so Encrypt's output round-trips only through Decrypt with the same Key string. Encrypt turns
 * ASCII bytes into Base64 text, and Decrypt reverses that.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;


namespace LicenseManagerCryptoLib.CryptoProviders
{
    public class LMCryptoProvider
    {
        /// <summary>
        /// volatile stops other threads from seeing a reference to a partly built instance through
        /// the double-checked lock below.
        /// </summary>
        private static volatile LMCryptoProvider _instance;
        private static readonly object syncRoot = new object();
        private readonly SymmetricAlgorithm _cryptoAlgorithm = null;

        public static LMCryptoProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again under the lock, so two threads that both saw null still
                        // create only one instance.
                        if (_instance == null)
                        {
                            _instance = new LMCryptoProvider();
                        }
                    }
                }
                return _instance;
            }
        }

        private string Key = "KEY_HERE";

        private LMCryptoProvider() 
        {
            _cryptoAlgorithm = new DESCryptoServiceProvider();
        }
        private byte[] GetLegalKey(string Key)
        {
            string sTemp;
            if (_cryptoAlgorithm.LegalKeySizes.Length > 0)
            {
                // Starts at the smallest legal size and adds SkipSize until the key's bits are
                // covered, then pads with spaces to that many bytes. For example, with a 64-bit
                // minimum, a 5-character key becomes 8 ASCII bytes.
                int lessSize = _cryptoAlgorithm.LegalKeySizes[0].MinSize;
                // while we already know a legal minimum size, let's check the other sizes in the
                // KeySizes collection to find the best size
                while (Key.Length * 8 > lessSize)
                {
                    lessSize += _cryptoAlgorithm.LegalKeySizes[0].SkipSize;
                }
                sTemp = Key.PadRight(lessSize / 8, ' ');
            }
            else
            {
                sTemp = Key;
            }
            return ASCIIEncoding.ASCII.GetBytes(sTemp);
        }
        public string Encrypt(string source)
        {
            byte[] bytIn = ASCIIEncoding.ASCII.GetBytes(source);
            MemoryStream ms = new MemoryStream();
            byte[] k = GetLegalKey(Key);

            _cryptoAlgorithm.Key = k;
            _cryptoAlgorithm.IV = k;
            ICryptoTransform encrypto = _cryptoAlgorithm.CreateEncryptor();
            CryptoStream cs = new CryptoStream(ms, encrypto, CryptoStreamMode.Write);
            cs.Write(bytIn, 0, bytIn.Length);
            cs.FlushFinalBlock();
            byte[] bytOut = ms.ToArray();

            return Convert.ToBase64String(bytOut, 0, bytOut.Length);
        }

        public string Decrypt(string source)
        {
            byte[] bytIn = Convert.FromBase64String(source);
            MemoryStream ms = new MemoryStream(bytIn, 0, bytIn.Length);
            var k = GetLegalKey(Key);

            _cryptoAlgorithm.Key = k;
            _cryptoAlgorithm.IV = k;
            ICryptoTransform encrypto = _cryptoAlgorithm.CreateDecryptor();
            CryptoStream cs = new CryptoStream(ms, encrypto, CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cs);
            return sr.ReadToEnd();
        }


        public enum CryptoProviderEnum
        {
            DES,
            RC2,
            Rijndael
        }
    }
}
