/*
 * Keeps file-block rules and an extension list in the registry through RegistryBackend. Each rule
 * is a numerically named subkey under Briririo\PolicyCenter holding CacheName, path, PolicyType,
 * recursive and pattern. Get, set and delete build the same key path, and GetNextRuleName picks
 * the next number from the existing names. The extension list is one comma-separated value under
 * Briririo\Tum\server.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Text;
using Briririo.Zalvimex.Prime;

namespace Briririo.Zalvimex.Prime
{
    public class WAFSPolicy: IWAFSPolicy
    {
        public void GetFileBlockRule(string sSubkey, out string sCacheName, out string sPath, out int iPolicyType, out int iRecursive, out string []sPattern)
        {
            sCacheName = string.Empty;
            sPath = string.Empty;
            iPolicyType = 0;
            iRecursive = 0;
            sPattern = null;
            if (sSubkey== null || string.Empty == sSubkey )
            {
                throw new Exception("Empty subkey passed in?");
            }

            StringBuilder oKey = new StringBuilder();
            oKey.Append(@"Briririo\PolicyCenter\");
            oKey.Append("\\");
            oKey.Append(sSubkey);
            // Each cast needs the stored type to match: strings for CacheName and path, ints for
            // PolicyType and recursive, and a string array for pattern. A value stored as another
            // type throws InvalidCastException.
            sCacheName = (string)RegistryBackend.GetValue(oKey.ToString(), "CacheName");
            sPath = (string)RegistryBackend.GetValue(oKey.ToString(), "path");
            iPolicyType = (int)RegistryBackend.GetValue(oKey.ToString(), "PolicyType");
            iRecursive = (int)RegistryBackend.GetValue(oKey.ToString(), "recursive");
            sPattern = (string[])RegistryBackend.GetValue(oKey.ToString(), "pattern");
        }

        public void SetFileBlockRule(string sSubkey, string sCacheName, string sPath, int iPolicyType, int iRecursive, string[] sPattern)
        {
            if (sSubkey == null || string.Empty == sSubkey)
            {
                throw new Exception("null subkey passed in?");
            }

            StringBuilder oKey = new StringBuilder();
            oKey.Append(@"Briririo\PolicyCenter\");
            oKey.Append("\\");
            oKey.Append(sSubkey);

            // Updates are partial: a null or empty string or a negative int skips that value and
            // leaves the stored one. For example, SetFileBlockRule("3", null, path, -1, 1, null)
            // writes only path and recursive under rule 3.
            if (sCacheName != null && string.Empty != sCacheName)
            {
                RegistryBackend.SetValue(oKey.ToString(), "CacheName", sCacheName);
            }
            if (sPath != null && string.Empty != sPath)
            {
                RegistryBackend.SetValue(oKey.ToString(), "path", sPath);
            }
            if (iPolicyType >= 0) 
            {
                RegistryBackend.SetValue(oKey.ToString(), "PolicyType", iPolicyType);
            }
            if (iRecursive >= 0) 
            {
                RegistryBackend.SetValue(oKey.ToString(), "recursive", iRecursive);
            }
            if (sPattern != null) 
            {                
                RegistryBackend.SetValue(oKey.ToString(), "pattern", sPattern);
            }
            
        }

        public string GetFileExtensions() 
        {
            return (string)RegistryBackend.GetValue(@"Briririo\Tum\server", "ECP1filesExtns");
        }

        public void SetFileExtensions( string sNewValue ) 
        {
            StringBuilder extensionsList = new StringBuilder();
            // Each comma-separated entry is trimmed and rejoined, so " .doc , .xls" becomes
            // ".doc,.xls". Empty entries stay, so "a,,b" is kept as is, and a null value throws on
            // Split.
            string[] extensions = sNewValue.Split(',');
            for (int i = 0, max = extensions.Count(); i < max; i++)
            {
                extensionsList.Append(extensions[i].Trim());
                if (i != max - 1)
                {
                    extensionsList.Append(",");
                }
            }
            RegistryBackend.SetValue(@"Briririo\Tum\server", "ECP1filesExtns", extensionsList.ToString().Trim());      
        }
        public string[] GetFileBlockRuleNames()
        {
            // CreateKey runs first so the parent key exists before its subkeys are listed.
            RegistryBackend.CreateKey(@"Briririo\PolicyCenter\");
            return RegistryBackend.GetKeys(@"Briririo\PolicyCenter\");
        }
        public void DeleteFileBlockRule(string sSubkey)
        {
            RegistryBackend.DeleteKey(@"Briririo\PolicyCenter\" + "\\" + sSubkey);
        }

        public string GetNextRuleName()
        {
            int max_ruleid = 0;
            // Keeps one more than the largest numeric name: names 0, 4 and 2 give "5", no names
            // give "0", and gaps are not reused. A non-numeric subkey name makes Convert.ToInt32
            // throw FormatException.
            foreach (string rule in GetFileBlockRuleNames())
            {
                max_ruleid = Math.Max(max_ruleid, Convert.ToInt32(rule) + 1);
            }
            return Convert.ToString(max_ruleid);
        }

    }

    
}
