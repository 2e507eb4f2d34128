using System;
using System.IO;
using System.Security;
using System.Diagnostics;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;


namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// Backs up the Briririo registry key, the SNMP trap key and the policy database into one
    /// cabinet with a Config.xml index, and restores them from it. sbDestDir is shared between
    /// DecompressCab and its callbacks, so one instance must not run two extractions at once.
    /// </summary>
    public class PrimeCabinet
    {
        // These must be incremented each time we add a new section to the Briririo.cab file
        private const int _HIVE = 0x0001;
        /// <summary>
        /// The section values are bit flags OR-ed into one mask and tested with AND, so each new
        /// section needs the next unused power of two, e.g. 0x0008.
        /// </summary>
        private const int _SNMP_TRAP = 0x0002;
        private const int _POLICY_DB = 0x0004;

        // Cabinet size and folder threshold
        private const int MediaSize = 999999999;        // This has to be smaller than over 2 gigabytes or compression will have problems finding unused file space
		/// <summary>
		/// FCI starts a new folder in the cabinet once the current one reaches about 900,000 bytes.
		/// </summary>
		private const int FolderThreshold = 900000;

        // This is the directory that the compressed files will be placed in.  All files will go to this
        // directory, regardless if the original path has the same source directory name
        private StringBuilder sbDestDir;
        private EventLog m_log = new EventLog("Briririo", ".", "Zalvimex");
        public PrimeCabinet()
        {
            sbDestDir = new StringBuilder();
        }

        /// <summary>
        /// Restore the User specificed configuration from the input XML file
        /// </summary>
        /// <param name="sFileName">complete path to the backed up Briririo.cab file</param>
        public void RestoreConfiguration(string sFileName)
        {
            // Exit if any part of the required input is missing
            if ((sFileName == null) || (string.Empty == sFileName))
            {
                throw new System.Exception(string.Format("{0}.  BriririoCab.RestoreConfiguration.  Invalid input parameter.", DateTime.Now));
            }

            PrimeHelper utils = new PrimeHelper();

            // The registry hive save and restore calls below depend on the privileges enabled
            // here.
            if (!(utils.EnablePrivs()))
            {
                throw new System.Exception("Could not enable privileges");
            }

            StringBuilder sbConfigDir = new StringBuilder(DirectoryHelper.getConfigDir());
            StringBuilder sbPolicyDest = new StringBuilder(string.Format("{0}\\{1}", sbConfigDir.ToString(), @"FASTShare$\Scheduler\policydb.xml"));
            
            StringBuilder sbConfigBackup = new StringBuilder(string.Format("{0}\\ConfigBackup", sbConfigDir.ToString()));
            if (!(Directory.Exists(sbConfigBackup.ToString())))
            {
                Directory.CreateDirectory(sbConfigBackup.ToString());
            }
            else
            {
                // Recreating the folder empty keeps files from an earlier restore from being
                // picked up by name.
                Directory.Delete(sbConfigBackup.ToString(), true);
                Directory.CreateDirectory(sbConfigBackup.ToString());
            }

            // Expand the file back to it's components
            if (!(DecompressCab(sFileName, sbConfigBackup.ToString())))
            {
                // Throw an exception and finish if we encountered an error in this method
                throw new System.Exception(string.Format("{0}.  BriririoCab.RestoreConfiguration.  DecompressCab failed.", DateTime.Now));
            }

            // Read the configuration XML and restore the registry keys
            XmlReader reader = null;
            try
            {
                // Config.xml names the file for each section. Only sections listed there are
                // restored, so a cabinet without the policy database leaves the current one in
                // place.
                reader = XmlReader.Create(string.Format("{0}\\{1}", sbConfigBackup.ToString(), "Config.xml"));
                StringBuilder sbSection = new StringBuilder();
                StringBuilder sbNode = new StringBuilder();
                while (reader.Read())
                {
                    // ReadElementContentAsString leaves the reader on the node after the element,
                    // and the loop's Read then steps past that node. The indentation whitespace
                    // that BackupConfiguration writes between section elements is what that step
                    // consumes.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Add the element name to the node string
                        sbNode.Append(reader.Name);                        
                        // Names are upper-cased before matching. The wrapper elements and version
                        // fall to default and are ignored.
                        switch (sbNode.ToString().ToUpper())
                        {
                            case "_HIVE":
                                // Read the _HIVE section.  The contents of this section is the file containing the hive dump
                                sbSection.Append(reader.ReadElementContentAsString());
                                // Restore the hive
                                RegistryBackend.RestoreKey("Briririo", string.Format("{0}\\{1}", sbConfigBackup.ToString(), sbSection.ToString()), RegistryBackend.RESTORE_KEY_FORMAT.REG_FORCE_RESTORE);
                                break;
                            case "_SNMP_TRAP":
                                // Read the TRAP_HIVE section.  The contents of this section is the file containing the hive dump
                                sbSection.Append(reader.ReadElementContentAsString());
                                // Restore the hive
                                RegistryBackend.RestoreKey(@"SYSTEM\CurrentControlSet\Services\SNMP\Parameters\TrapConfiguration\public", string.Format("{0}\\{1}", sbConfigBackup.ToString(), sbSection.ToString()), RegistryBackend.RESTORE_KEY_FORMAT.REG_FORCE_RESTORE);
                                break;
                            case "_POLICY_DB":
                                // Read the POLCY_DB section.  The contents of this section is the XML file containing the policy db
                                sbSection.Append(reader.ReadElementContentAsString());
                                // Restore the policy database
                                File.Replace(string.Format("{0}\\{1}", sbConfigBackup.ToString(), sbSection.ToString()), sbPolicyDest.ToString(), null);
                                break;
                            default:
                                break;
                        }
                    }
                    // Clear-out the stringbuilders
                    sbNode.Remove(0, sbNode.Length);
                    sbSection.Remove(0, sbSection.Length);
                }
            }
            catch
            {
                int Value = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                throw new System.Exception(string.Format("{0}.  BriririoCab.RestoreConfiguration.  XmlReader failed. Error is {1}.", DateTime.Now, Value));
            }
            finally
            {
                if (null != reader)
                {
                    // Closing in finally releases Config.xml even when a section restore throws.
                    reader.Close();
                }
            }
       }
        public void BackupConfiguration(string sBackupCabFileName)
        {
            long ErrInfo = -1;
            int nSections = 0;

            // Exit if the input parameter does not exist
            if ((sBackupCabFileName == null) || (string.Empty == sBackupCabFileName))
            {
                throw new System.Exception(string.Format("{0}.  BriririoCab.BackupConfiguration.  Invalid input parameter.", DateTime.Now));
            }

            PrimeHelper utils = new PrimeHelper();
            CabCompressor compBase = new CabCompressor();

            if (!(utils.EnablePrivs()))
            {
                throw new System.Exception(string.Format("{0}.  BriririoCab.BackupConfiguration.  EnablePrivs failed.", DateTime.Now));
            }
            // Create the backup cab file
            if (File.Exists(sBackupCabFileName))
            {
                File.Delete(sBackupCabFileName);
            }

            try
            {
                // Get the Briririo configuration directory
                StringBuilder sbConfigDir = new StringBuilder(DirectoryHelper.getConfigDir());

                // Name of the file to use
                StringBuilder sbHive = new StringBuilder(string.Format("{0}\\{1}", sbConfigDir.ToString(), "SHPCHive.dat"));
                // A leftover dump from an earlier run is removed so the save starts with no file
                // at this path.
                if (File.Exists(sbHive.ToString()))
                {
                    File.Delete(sbHive.ToString());
                }

                // Save the Briririo key in the config directory
                RegistryBackend.SaveKey("Briririo", sbHive.ToString(), RegistryBackend.SAVED_KEY_FORMAT.REG_LATEST_FORMAT);
                nSections |= _HIVE;

                // Backup the trap hive
                sbHive.Remove(0, sbHive.Length);
                sbHive.Append(string.Format("{0}\\{1}", sbConfigDir.ToString(), "SNMP.dat"));
                if (File.Exists(sbHive.ToString()))
                {
                    File.Delete(sbHive.ToString());
                }
                RegistryBackend.SaveKey(@"SYSTEM\CurrentControlSet\Services\SNMP\Parameters\TrapConfiguration\public", sbHive.ToString(), RegistryBackend.SAVED_KEY_FORMAT.REG_LATEST_FORMAT);
                nSections |= _SNMP_TRAP;

                // Backup the polcy database
                StringBuilder sbPolicyFile = new StringBuilder();
                sbPolicyFile.Append(string.Format("{0}\\{1}", sbConfigDir.ToString(), @"FASTShare$\Scheduler\policydb.xml"));
                sbHive.Remove(0, sbHive.Length);
                sbHive.Append(string.Format("{0}\\{1}", sbConfigDir.ToString(), "policydb.xml"));
                if (File.Exists(sbHive.ToString()))
                {
                    File.Delete(sbHive.ToString());
                }
                if (File.Exists(sbPolicyFile.ToString()))
                {
                    File.Copy(sbPolicyFile.ToString(), sbHive.ToString(), true);
                    // The policy section is optional. If the scheduler has no policydb.xml, its
                    // bit stays clear, Config.xml omits it and restore skips it.
                    nSections |= _POLICY_DB;
                }

                // Set up the cabinet in the directory of the requested backup file
                StringBuilder sbPath = new StringBuilder(Path.GetDirectoryName(sBackupCabFileName));
				// CabPath must end with a separator, e.g. "D:\Backups\x.cab" gives path
				// "D:\Backups\" and name "x.cab".
				sbPath.Append(@"\");
				SetCabParameters(ref compBase, sbPath.ToString(), Path.GetFileName(sBackupCabFileName));                      

                // Create the Briririo config info file for the input.  Strip out any missing sections.
                XmlWriterSettings xmlSettings = new XmlWriterSettings();
                xmlSettings.Indent = true;
                // Config.xml is built beside the dumps in the config directory. It lists only the
                // sections whose bits were set above.
                XmlWriter xmlWrite = XmlWriter.Create(string.Format("{0}\\{1}", sbConfigDir.ToString(), "Config.xml"), xmlSettings);
                xmlWrite.WriteStartDocument();

                xmlWrite.WriteStartElement("ConfigurationXML");
                xmlWrite.WriteStartElement("Configuration_Backup"); 
                xmlWrite.WriteElementString("version", "2.0");
                xmlWrite.WriteEndElement();

                xmlWrite.WriteStartElement("Configuration_Sections");
                if ((nSections & _HIVE) == _HIVE)
                {
                    xmlWrite.WriteElementString("_HIVE", "SHPCHive.dat");

                    // Perform the compress operation
                    sbHive.Remove(0, sbHive.Length);
                    sbHive.Append(string.Format("{0}\\{1}", sbConfigDir.ToString(), "SHPCHive.dat"));
                    compBase.AddFile(sbHive.ToString(), Path.GetFileName(sbHive.ToString()), false, FciCompression.MsZip);
                    // Each local copy is deleted once added, so no dump remains in the config
                    // directory.
                    File.Delete(sbHive.ToString());
                }
                if ((nSections & _SNMP_TRAP) == _SNMP_TRAP)
                {
                    xmlWrite.WriteElementString("_SNMP_TRAP", "SNMP.dat");

                    // Perform the compress operation
                    sbHive.Remove(0, sbHive.Length);
                    sbHive.Append(string.Format("{0}\\{1}", sbConfigDir.ToString(), "SNMP.dat"));
                    compBase.AddFile(sbHive.ToString(), Path.GetFileName(sbHive.ToString()), false, FciCompression.MsZip);
                    File.Delete(sbHive.ToString());
                }
                if ((nSections & _POLICY_DB) == _POLICY_DB)
                {
                    xmlWrite.WriteElementString("_POLICY_DB", "policydb.xml");

                    // Perform the compress operation
                    sbHive.Remove(0, sbHive.Length);
                    sbHive.Append(string.Format("{0}\\{1}", sbConfigDir.ToString(), "policydb.xml"));
                    compBase.AddFile(sbHive.ToString(), Path.GetFileName(sbHive.ToString()), false, FciCompression.MsZip);
                    File.Delete(sbHive.ToString());
                }
                xmlWrite.WriteEndElement();

                xmlWrite.WriteEndElement();
                xmlWrite.WriteEndDocument();

                // End the XML file
                xmlWrite.Flush();
                xmlWrite.Close();

                // Now add the config file to the cab
                sbHive.Remove(0, sbHive.Length);
                sbHive.Append(string.Format("{0}\\{1}", sbConfigDir.ToString(), "Config.xml"));
                // Config.xml is added last, after it has been flushed and closed, so the cabinet
                // holds its complete contents.
                compBase.AddFile(sbHive.ToString(), Path.GetFileName(sbHive.ToString()), false, FciCompression.MsZip);
                File.Delete(sbHive.ToString());

                // Finish-up the cabinet
                compBase.FlushCabinet();
                ErrInfo = 0;
            }
            catch
            {
                ErrInfo = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                throw new System.Exception(string.Format("{0}.  BriririoCab.RestoreConfiguration.  Error occured writing info to the backup cab file. Error is {1}.", DateTime.Now, ErrInfo));
            }
            finally
            {
                // Dispose runs on both success and failure.
                compBase.Dispose();
            }
 
        }
        /// <summary>
        /// Decompress a input Cabinet file
        /// </summary>
        /// <param name="sCabFile"></param>
        /// <param name="sDestination"></param>
        public bool DecompressCab(string sCabFile, string sDestination)
        {
            bool bRC = false;

            if ((sCabFile == null) || (string.Empty == sCabFile))
            {
                return bRC; // Exit if cab input is missing
            }
            if ((sDestination == null) || (string.Empty == sDestination))
            {
                return bRC; // Exit if destination input is missing
            }

            // Destination is a good directory.  set the StringBuilder
            sbDestDir.Remove(0, sbDestDir.Length);
            sbDestDir.Append(sDestination);

            // Make sure that the dest dir ends with a DirectorySeparatorChar
            if (!(sDestination.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())))
            {
                sbDestDir.Append(Path.DirectorySeparatorChar);
            }

            // Instantate the members used here
            CabDecompressor decomp = new CabDecompressor();
            FdiCabinetInfo pInfo = new FdiCabinetInfo();


            // Be sure that we can handle the cab file
            decomp.NotifyCloseFile += new NotifyEventHandler(decomp_NotifyCloseFile);
            decomp.NotifyCopyFile += new NotifyEventHandler(decomp_NotifyCopyFile);

            FileStream fs = new FileStream(sCabFile, FileMode.Open, FileAccess.Read);
            // Extraction runs only when the header check accepts the file. Otherwise the method
            // returns false.
            if (decomp.IsCabinetFile(fs, pInfo))
            {
                bRC = decomp.ExtractFiles(sCabFile);
            }
            return bRC;
        }
        void decomp_NotifyCopyFile(object sender, NotifyEventArgs e)
        {
            int Value = 0;
            StringBuilder sbTemp = new StringBuilder(sbDestDir.ToString());
            sbTemp.Append(e.args.str1);
            IntPtr handle = CabIO.FileOpen(sbTemp.ToString(), FileAccess.Write, FileShare.ReadWrite, FileMode.Create, ref Value);
            // Under the FDI copy-file notification, the result is the handle the decompressor
            // writes the file's data to.
            e.Result = handle.ToInt32();
        }

        void decomp_NotifyCloseFile(object sender, NotifyEventArgs e)
        {
            int Value = 0;
            StringBuilder sbTemp = new StringBuilder(sbDestDir.ToString());
            sbTemp.Append(e.args.str1);
            // The handle is closed before times are set, so no later write to the file changes the
            // write time.
            CabIO.FileClose(e.args.FileHandle, ref Value, null);
            DateTime pTime;

            // DOS date/time has two-second resolution, so restored times are rounded to even
            // seconds.
            pTime = FileControl.DateTimeFromDosDateTime(e.args.FileDate, e.args.FileTime);

            File.SetCreationTime(sbTemp.ToString(), pTime);
            File.SetLastWriteTime(sbTemp.ToString(), pTime);

            // Now set the file attributes
            FileAttributes flattr;
            flattr = FileControl.FileAttributesFromFAttrs(e.args.FileAttributes);
            File.SetAttributes(sbTemp.ToString(), flattr);

            // A nonzero result tells FDI the close succeeded. Zero would abort the extraction.
            e.Result = 1;
        }
        private void SetCabParameters(ref CabCompressor oComp, string sDest, string sCabName)
        {
            oComp.CabInfo.MaxCabinetSize = MediaSize;
            oComp.CabInfo.MaxFolderSize = FolderThreshold;

            oComp.CabInfo.HeaderReserve = 0;
            oComp.CabInfo.FolderReserve = 0;
            oComp.CabInfo.DataReserve = 0;

            oComp.CabInfo.CabinetNumber = 1;
            oComp.CabInfo.DiskNumber = 0;
            oComp.CabInfo.SetId = 7079;
            oComp.CabInfo.DiskName = string.Empty;

            oComp.CabInfo.CabPath = sDest;
            oComp.CabInfo.CabName = sCabName;
		}

    }
    /// <summary>
    /// Structure containing information with regard to new folder creation
    /// </summary>
    public struct FdiNewFolderArgs
    {
		private IntPtr pFolderReserve;

		private Int16 cbFolderReserve;

		private Int16 iFolder;

        public IntPtr FolderReserve
        {
            get
            {
                return this.pFolderReserve;
            }
        }
        public short FolderReserveLength
        {
            get
            {
                return this.cbFolderReserve;
            }
        }

        public short FolderNumber
        {
            get
            {
                return this.iFolder;
            }
        }
    }
    /// <summary>
    /// Structure containing decryption information
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FdiDecrypt
    {
        [FieldOffset(0)]
        private FdiDecryptType fdidt;

        /// <summary>
        /// These offsets assume a 4-byte FdiDecryptType and a 4-byte pointer, with the argument
        /// union starting at 8.
        /// </summary>
        [FieldOffset(4)]
		private IntPtr pvUser;

        /// <summary>
        /// NewCabinet, NewFolder and Decrypt overlay one another at offset 8. Only the one matching
        /// DecryptType holds meaningful data.
        /// </summary>
        [FieldOffset(8)]
        public FdiNewCabinetArgs NewCabinet;

        [FieldOffset(8)]
        public FdiNewFolderArgs NewFolder;

        [FieldOffset(8)]
        public FdiDecryptArgs Decrypt;

        public FdiDecryptType DecryptType
        {
            get
            {
                return this.fdidt;
            }
        }

        public object UserData
        {
            get
            {
                // pvUser must hold a value produced by GCHandle.ToIntPtr. A zero pointer makes
                // FromIntPtr throw.
                return (GCHandle.FromIntPtr(this.pvUser)).Target;
            }
        }
    }
}
