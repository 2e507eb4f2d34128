/*
 * Reads file-set information from the local machine's registry under TAFS\FileSets and returns it
 * as ArrayLists of strings. listfilesets returns the subkey names, and getdisconnfilenames opens
 * one named subkey and decodes a file name from each of its values. Both report failures in
 * message boxes and then return whatever list they had built.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Text;

namespace FastTool
{
    public class disconnect
    {
        #region "Constants"

        public const string TAFS_FILE_SET_KEY = @"TAFS\FileSets";
        /// <summary>
        /// Holds the count of file names decoded by the last getdisconnfilenames call; shared
        /// across all instances and reset to zero by the constructor.
        /// </summary>
        public static int filesetentries;

        #endregion

        #region "Constructors"

        public disconnect()
        {
            filesetentries = 0;
        }

        #endregion 


        /// <summary>
        /// List the filesetname found in the Registry
        /// </summary>
        public static ArrayList listfilesets()
        {
            ArrayList fsnames = new ArrayList();
            RegistryKey regkey = Registry.LocalMachine;

            try
            {
                // Opens the key read-only; a missing key yields null rather than an exception.
                regkey = regkey.OpenSubKey(TAFS_FILE_SET_KEY);

                if (regkey == null)
                {
                    MessageBox.Show(@"Unable open registry TAFS\FileSets.",
                                    "Error",
                                     MessageBoxButtons.OK);
                    return fsnames;
                }

                //Get data out of the registry
                foreach (string value in regkey.GetSubKeyNames())
                {
                    fsnames.Add(value);
                }

                regkey.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception", MessageBoxButtons.OKCancel);

            }

            return fsnames;
        }


        /// <summary>
        /// Returns the list of files of given file set
        /// </summary>
        /// <param name="filesetname">File set name selected</param>
        public static ArrayList getdisconnfilenames(string filesetname)
        {
            ArrayList filenames = new ArrayList();
            string regpath;
            string fname = "";
            int j, noof = 0;
            int fs = 0;
            // Reset first, so if an exception stops the loop the count stays 0 even though some
            // names may already be in the list.
            filesetentries = 0;


            RegistryKey regkey = Registry.LocalMachine;
            regpath = @"TAFS\FileSets\" + filesetname;


            try
            {
                regkey = regkey.OpenSubKey(regpath);

                if (regkey == null)
                {
                    MessageBox.Show("Unable open filesetname in registry TAFS\\FileSets.",
                                    "Error",
                                     MessageBoxButtons.OK);
                    return filenames;
                }


                //Get data from registry
                foreach (string value in regkey.GetValueNames())
                {
                    // The value named "0:0" is not treated as a file entry; the comparison is
                    // case-sensitive.
                    if (0 != string.Compare(value, "0:0"))
                    {
                        byte[] x = (byte[])regkey.GetValue(value);
                        // A value that is not binary, or is shorter than 32 bytes, throws here and
                        // is reported by the catch below, which ends the loop.
                        byte[] z = new byte[x.Length - 32];

                        j = 32;
                        for (; j < x.Length; j++)
                        {
                            z[fs] = x[j];
                            fs++;
                        }

                        // The bytes after the 32-byte header are decoded as UTF-16; for example, a
                        // 40-byte value leaves 8 bytes, which decode to 4 characters.
                        fname = new UnicodeEncoding().GetString(z);
                        filenames.Add(fname);
                        j = 0;
                        fs = 0;
                        noof++;
                        fname = "";
                    }
                }

                // Only reached when every value has been read without an exception.
                filesetentries = noof;
                regkey.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception", MessageBoxButtons.OKCancel);

            }

            return (filenames);
        }
    }
}
