/*
 * Reads and writes Windows INI-style files through the kernel32 private-profile functions, with
 * every call naming the file path explicitly. Single values are read one key at a time into a
 * 255-character buffer. Key lists come from parsing a whole section, returned as NUL-separated
 * key=value pairs. GetKeysAndValues combines the two by reading each listed key again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;

namespace Briririo.Zalvimex.Prime
{
    public class GFCCoreDockerConfigManager
    {
        [DllImport("kernel32.dll")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileSection(string section, byte[] buffer, int size, string filePath);

        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32.dll")]
        private static extern uint GetPrivateProfileSectionNames(byte[] buffer, int size, string fileName);

        /// <summary>
        /// Win32 behaviour: a null val deletes the key and a null key deletes the whole section.
        /// The API result is discarded.
        /// </summary>
        public void write(string fileName, string section, string key, string val)
        {
            WritePrivateProfileString(section, key, val, fileName);
           
        }

        public string Read(string fileName, string section, string key)
        {
            StringBuilder tmpBuff = new StringBuilder(255);                    
            // A missing key or file yields the empty default, and values longer than 254
            // characters come back truncated.
            GetPrivateProfileString(section, key, "", tmpBuff, 255, fileName);

            return tmpBuff.ToString();
        }

        public List<Tuple<string, string>> GetKeysAndValues(string fileName, string section)
        {
            List<Tuple<string, string>> keyValues = new List<Tuple<string, string>>();
            foreach (string key in GetKeys(fileName, section))
            {                
                keyValues.Add(new Tuple<string, string>(key, Read(fileName, section, key)));
            }
            return keyValues;
        }

        public List<string> GetKeys(string fileName, string section)
        {
            byte[] tmpBuffer = new byte[1024];
            // A section larger than the 1024-byte buffer is cut short, so its trailing entries are
            // lost.
            GetPrivateProfileSection(section, tmpBuffer, tmpBuffer.Length, fileName);

            // Example: the bytes "a=1\0b=2\0\0" trim to "a=1\0b=2" and split into two entries,
            // giving the keys a and b. ASCII decoding turns any byte above 127 into '?'.
            string[] keyValues = System.Text.Encoding.ASCII.GetString(tmpBuffer).Trim('\0').Split('\0');

            List<string> keys = new List<string>();
            foreach (string keyValue in keyValues)
            {
                int separator = keyValue.IndexOf("=");
                // Entries without an '=' are skipped.
                if (separator >= 0)
                {
                    keys.Add(keyValue.Substring(0, separator));
                }
            }
            return keys;
        }
        public string[] GetSectionNames(string fileName)
        {
            try
            {
                byte[] tmpBuffer = new byte[1024];
                GetPrivateProfileSectionNames(tmpBuffer, tmpBuffer.Length, fileName);

                // Unused buffer space stays as zero bytes, so splitting on NUL leaves empty
                // strings, which the filter removes.
                return Encoding.Default.GetString(tmpBuffer).Split('\0').Where(section => !string.IsNullOrEmpty(section)).ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
