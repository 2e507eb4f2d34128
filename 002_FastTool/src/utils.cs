/*
 * Static helpers that report the host name and address, run an external tool and wait for it, and
 * read values under one HKLM registry key to build a version string and an XML state-file path.
 * Both registry readers show each failure in a message box and return an empty string or false
 * instead of throwing, so callers must check the result.
 */
using System;
using System.Management;
using System.Net;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;

namespace FastTool
{
    public class utils
    {
        /// <summary>
        /// Starts with a backslash so it can be appended directly to a directory value that has no
        /// trailing separator.
        /// </summary>
        public const String TAFSSTATEXML = "\\tafsState.xml";

        /// <summary>
        /// Subkey opened under HKEY_LOCAL_MACHINE; the constants below are value names inside it.
        /// </summary>
        public const string REG_BRIRIRIO = "SOFTWARE\\Briririo";
        public const string DEBUGLOGDIR = "DebugLogDir";
        public const string REG_VERSIONMAJ = "Version_MAJ";
        public const string REG_VERSIONMIN = "Version_MIN";
        public const string REG_PATCH = "Version_PATCH";
        public const string REG_FIX = "Version_FIX";
        public const string REG_BUILD = "Version_BUILD";

        public utils() { }

        public static String GetHostByName()
        {
            return System.Net.Dns.GetHostName();
        }

        public static String GetHostIP()
        { 
            // Takes the first entry of the resolved address list, so whether an IPv4 or IPv6
            // address comes back depends on the resolver's ordering.
            return System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList[0].ToString();
        }

        /// <summary>
        /// Blocks the calling thread until the tool exits; start failures, such as the executable
        /// not being found, are caught and shown rather than rethrown.
        /// </summary>
        public static void RunTAFSutilsd()
        {
            Process p = new Process();
            try
            {
                p.StartInfo.FileName = @"tafsutils.exe";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.Arguments = " -d L:";
                p.Start();

                p.WaitForExit();
            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message, "Exception", MessageBoxButtons.OKCancel);
            }

        }

        /// <summary>
        /// Values are read in a fixed order, and the first missing one stops the read with an empty
        /// result. For example, MAJ 1, MIN 2, PATCH 3, FIX 4 and BUILD 567 give "1 . 2 . 3 . 4 -
        /// 567".
        /// </summary>
        public static String Getfastversion()
        {
            String version_maj, version_min, version_patch, version_fix, version_build;
            RegistryKey Lmkey;

            String fastversion = "";
            Lmkey = Registry.LocalMachine;
            try
            {
                Lmkey = Lmkey.OpenSubKey(REG_BRIRIRIO);
                if (Lmkey == null)
                {
                    MessageBox.Show("Unable to open registry SOFTWARE\\Briririo.", "Error", MessageBoxButtons.OK);
                    return fastversion;
                }
                // The cast throws if a value is stored as a non-string type such as a DWORD; the
                // catch block then shows it and the empty string is returned.
                version_maj = (String)Lmkey.GetValue(REG_VERSIONMAJ);
                if (version_maj == null)
                {
                    MessageBox.Show("Unable to get registry value for SOFTWARE\\Briririo\\Version_MAJ.", "Error", MessageBoxButtons.OK);
                    return fastversion;
                }
                version_min = (String)Lmkey.GetValue(REG_VERSIONMIN);
                if (version_min == null)
                {
                    MessageBox.Show("Unable to get registry value for SOFTWARE\\Briririo\\Version_MIN.", "Error", MessageBoxButtons.OK);
                    return fastversion;
                }
                version_patch = (String)Lmkey.GetValue(REG_PATCH);
                if (version_patch == null)
                {
                    MessageBox.Show("Unable to get registry value for SOFTWARE\\Briririo\\Version_PATCH.", "Error", MessageBoxButtons.OK);
                    return fastversion;
                }
                version_fix = (String)Lmkey.GetValue(REG_FIX);
                if (version_fix == null)
                {
                    MessageBox.Show("Unable to get registry value for SOFTWARE\\Briririo\\Version_FIX.", "Error", MessageBoxButtons.OK);
                    return fastversion;
                }
                version_build = (String)Lmkey.GetValue(REG_BUILD);
                if (version_build == null)
                {
                    MessageBox.Show("Unable to get registry value for SOFTWARE\\Briririo\\Version_BUILD.", "Error", MessageBoxButtons.OK);
                    return fastversion;
                }

                fastversion = version_maj + " . " + version_min + " . " + version_patch + " . " + version_fix + " - " + version_build;
                Lmkey.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Exception", MessageBoxButtons.OKCancel);
            }
            return fastversion;
        }


        /// <summary>
        /// Returns true and sets xmlpath on success; on failure xmlpath keeps its incoming value.
        /// </summary>
        public static Boolean GetTAFSxmlfilepath(ref String xmlpath)
        {
            bool retval = true;
            RegistryKey Lmkey;
            Lmkey = Registry.LocalMachine;
            try
            {
                Lmkey = Lmkey.OpenSubKey(REG_BRIRIRIO);
                if (Lmkey == null)
                {
                    MessageBox.Show("Unable open registry SOFTWARE\\Briririo.", "Error", MessageBoxButtons.OK);
                    retval = false;
                }
                else
                {
                    // A missing DebugLogDir yields null here, and the concatenation below then
                    // produces just "\tafsState.xml" while still returning true.
                    xmlpath = (String)Lmkey.GetValue(DEBUGLOGDIR);
                    // For example, "C:\Logs" becomes "C:\Logs\tafsState.xml".
                    xmlpath = xmlpath + TAFSSTATEXML;
                    Lmkey.Close();
                }
            }
            catch (Exception e)
            {
                // A cast failure on the read above lands here before xmlpath is assigned, so the
                // caller's value is unchanged.
                MessageBox.Show(e.Message, "Exception", MessageBoxButtons.OKCancel);
                retval = false;
            }
            return retval;
        }

    }
}
