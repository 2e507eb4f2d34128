using System;
using System.Globalization;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// Checks the fields of a licence key from license.xml. Every check returns 0 when it passes.
    /// The key algorithm that binds a key to a MAC address is not part of this product's sources,
    /// so verify_license_key cannot confirm any key and refuses them all.
    /// </summary>
    public class PrimeLibKeys
    {
        public struct licensekey
        {
            public string cap;
            public string expdate;
            public string key;
            public string role;
            public int numconn;
        }

        private const int E_FAIL = unchecked((int)0x80004005);

        // The license file holds at most four keys.
        private const int MAX_LICENSE_KEYS = 4;

        private static readonly string[] Caps = { "SYMFO", "DAFO", "RAFO", "SYM", "TEA", "FO" };

        private static readonly string[] Roles = { "TRA", "TDA", "LKPRI", "LKSEC", "LKDR-PRI", "LKDR-SEC" };

        public int valid_cap(ref licensekey hLicKey)
        {
            if (string.IsNullOrEmpty(hLicKey.cap))
                return -1;
            foreach (string cap in Caps)
            {
                if (hLicKey.cap.Contains(cap))
                    return 0;
            }
            return -1;
        }

        public int valid_role(string sRole)
        {
            return Array.IndexOf(Roles, sRole) >= 0 ? 0 : -1;
        }

        public int valid_num(int iNum)
        {
            return (iNum >= 1 && iNum <= MAX_LICENSE_KEYS) ? 0 : -1;
        }

        /// <summary>
        /// The expiry date must be a date and not before today.
        /// </summary>
        public int valid_date(string sExpDate)
        {
            DateTime expiry;
            if (!DateTime.TryParse(sExpDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry))
                return -1;
            return expiry.Date >= DateTime.Today ? 0 : -1;
        }

        public long verify_license_key(licensekey hLicKey, string sMacAddress)
        {
            return E_FAIL;
        }
    }
}
