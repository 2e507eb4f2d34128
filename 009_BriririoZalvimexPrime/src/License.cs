namespace Briririo.Zalvimex.Prime
{
    using LicenseManagerCryptoLib.CryptoProviders;
    using Newtonsoft.Json;
    using ServicesHelper;
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Management.Automation;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web.Script.Serialization;
    using System.Xml;
    using System.Xml.XPath;
    using Briririo.Zalvimex.Prime.Models;

    /// <summary>
    /// Keeps up to four lkey nodes in license.xml in the install dir, checks their role and
    /// capability combinations, and mirrors accepted keys into the registry. Every load and
    /// verification overwrites the shared members, so the order of calls matters.
    /// </summary>
    public class License : ILicense
    {
        #region Class Static Variables

        //File names

        /// <summary>
        /// Holds the name of the file where the license information is kept.
        /// </summary>
        const string LICENSE_FILE_NAME = "\\license.xml";

        /// <summary>
        /// Holds the name of the temporary file where the new format license information is kept.
        /// </summary>
        const string TEMP_LICENSE_FILE_NAME = "\\temp_license.xml";

        /// <summary>
        /// Holds the name of the backup copy of the file where the license information is kept.
        /// </summary>
        const string BACKUP_LICENSE_FILE_NAME = "\\bu_license.xml";

        /// <summary>
        /// Holds the defined constants for XML tag names
        /// </summary>
        const string FAILOVER_PRI = "Primary";
        const string FAILOVER_SEC = "Secondary";
        /// <summary>
        /// The V3 and V4 readers compare these tag names against lower-cased element names, so the
        /// values must stay lower-case.
        /// </summary>
        const string KEY = "key";
        const string CAP = "cap";
        const string ROLE = "role";
        const string NUMCON = "numcon";
        const string VERSION = "version";
        const string EXPIRY = "expiry";
        const string LKEY = "lkey";
        const string V4 = "v4";
        const string V3 = "v3";
        /// <summary>
        /// Role and capability values are compared case-sensitively, and capabilities by substring,
        /// so FO also matches DAFO, RAFO and SYMFO.
        /// </summary>
        const string TRA = "TRA";
        const string TDA = "TDA";
        /// <summary>
        /// The four LK roles fill the failover slots, not the role/cap columns.
        /// </summary>
        const string LKPRI = "LKPRI";
        const string LKSEC = "LKSEC";
        const string LKDRPRI = "LKDR-PRI";
        const string LKDRSEC = "LKDR-SEC";
        const string DAFO = "DAFO";
        const string RAFO = "RAFO";
        const string SYMFO = "SYMFO";
        const string SYM = "SYM";
        const string FO = "FO";
        const string TEA = "TEA";


        /// <summary>
        /// Holds the maximum number of licenses that can be stored in the file.
        /// </summary>
        private const int LICENSE_NODE_LIMIT = 4;

        /// <summary>
        /// Holds the limit of number of licensekeys required for a device role to potentially
        /// require a failover configuration.
        /// </summary>
        private const int Briririo_LIC_NODE_LIMIT = 2;

        /// <summary>
        /// Holds the required number of licensekeys required for a FO configuration.
        /// </summary>
        private const int FAILOVER_LIC_NODE_LIMIT = 2;

        /// <summary>
        /// Holds the limit on the number of license-key nodes that are
        /// defined for a device-role.
        /// </summary>
        private const int Briririo_LIC_ROLE_LIMIT = 2;

        #endregion
        #region Class Member Variables |

        /// <summary>
        /// Holds the device role and capability.
        /// </summary>
        private string m_sDeviceRoleCap;

        /// <summary>
        /// Acts as a counter when iterating the XML node list. And holds zero-based index 
        /// into the Role Capability 2-D array.  It can either be a zero or one(dual role capability).
        /// </summary>
        private int m_iTrcIndex;

        /// <summary>
        /// Acts as a counter when iterating the XML node list. And holds zero-based index 
        /// into the Failover Role array.  It can either be a zero or one(dual FO configuration).
        /// </summary>
        private int m_iFrIndex;

        /// <summary>
        /// Holds a count of the licenses in the system.
        /// </summary>
        private int m_LicenseCount;

        /// <summary>
        /// Holds the capability of the first license.
        /// </summary>
        private string m_sGcap;

        /// <summary>
        /// Holds the license node with the TRA role.
        /// </summary>
        private XmlNode m_cacheNode;

        /// <summary>
        /// Holds the license node with the TDA role.
        /// </summary>
        private XmlNode m_serverNode;

        /// <summary>
        /// Holds the license node with the LKPRI or LKSEC role.
        /// </summary>
        private XmlNode m_failOneNode;

        /// <summary>
        /// Holds the license node with the LKDR-PRI or LKDR-SEC role.
        /// </summary>
        private XmlNode m_failTwoNode;

        /// <summary>
        /// Indicates whether the licenses form a failover configuration.
        /// </summary>
        private bool m_bFOFlag;

        /// <summary>
        /// Holds the XmlDocument of the new license file being added.
        /// </summary>
        private XmlDocument m_XmlNewLicenseDoc;

        /// <summary>
        /// Holds the role/capability array for the new license file.
        /// </summary>
        private string[,] m_saNewBriririoRoleCap;

        /// <summary>
        /// Holds the failover roles for the new license file.
        /// </summary>
        private string[] m_NewfailoverRole;

        /// <summary>
        /// Holds the license versions of the new license file.
        /// </summary>
        private string[] m_sNewLicenseVersions;

        /// <summary>
        /// Holds the cluster enabled value read from the registry.
        /// </summary>
        private int m_clusterEnabled;

        /// <summary>
        /// Holds the full path of the license file.
        /// </summary>
        private StringBuilder m_sbLicenseFile = new StringBuilder();

        /// <summary>
        /// Holds an EventLog instance for writing to the system log.
        /// </summary>
        private EventLog m_log = new EventLog("Briririo", ".", "Zalvimex");

        /// <summary>
        /// Holds an XmlDocument object which is our representation of the license file as it is stored
        /// on the system.
        /// </summary>
        private XmlDocument m_XmlLicenseDoc = new XmlDocument();

        /// <summary>
        /// Holds a 2 by 2 array of strings instance.  The 2 by 2 structure is two rows by
        /// two columns which is used as follows:
        /// |   CAP1     CAP2   |
        /// |   ROLE1    ROLE2  |
        /// </summary>
        private string[,] m_szRoleCap = new string[LICENSE_NODE_LIMIT / 2, LICENSE_NODE_LIMIT / 2];

        /// <summary>
        /// Holds a two element array of strings.  The array is used to determine if there 
        /// exists two licenses to match the required failover-related device roles.  It
        /// is used as follows:  Each element is the accessible container for the retrieved
        /// failover-device roles.  I.e.:
        ///           [0]
        ///           [1]
        /// It is checked for the existance of corresponding failover-related roles only when a
        /// license corresponds to failover-configuration which is indicated by having a cap value of
        /// DRFO or LKFO.
        /// </summary>
        private string[] m_failoverRole = new string[LICENSE_NODE_LIMIT / 2];

        /// <summary>
        /// This is a  four element array of license version numbers.
        ///|   [0]    [1]    [2]    [3] |
        ///|   "v4"   "v4"   null   null|
        /// </summary>
        private string[] m_sLicenseVersions = new string[LICENSE_NODE_LIMIT];

        /// <summary>
        /// Stays -1 until a load with bNewFile true succeeds, and returns to -1 when such a load
        /// fails.
        /// </summary>
        private int m_NewLicenseCount = -1;

        #endregion



        /// <summary>
        /// Constructor.  Initializes the member variables for the class instance.
        /// </summary>
        public License()
        {


            this.m_sbLicenseFile.Append(DirectoryHelper.getInstallDir());
            this.m_sbLicenseFile.Append(LICENSE_FILE_NAME);

            // The return code is discarded, so construction never fails on an invalid or absent
            // license. The call also sets the role/cap and failover arrays to empty strings before
            // any other member reads them.
            VerifyLicenseFile();
        }

        /// <summary>
        /// public read-only property
        /// Read-only property for 7.3 User level IDs, simply
        /// returns the value of the backing store:  m_LicenseCount.
        /// </summary>
        public int LicenseCount { get { return m_LicenseCount; } }

        /// <summary>Uploads a file with a license key.
        /// This operation first deletes any license that is already installed on the server.
        /// </summary>
        /// <param name="sLicenseKey">The license key. May be one or more keys.</param>
        public void UploadLicense(string sLicenseKey)
        {
            // Before we perform the upload, we want to delete whatever license is there.

            DeleteLicense();

            // We put the upload file in the same folder where the configuration file resides.

            string sUploadFilePath = DirectoryHelper.getInstallDir() + @"\upload_license.xml";

            //
            //  Create registry paths
            //
            RegistryBackend.CreateKey("Software\\Briririo\\LicenseKey");
            // Recreated because DeleteLicense removed the LicenseKey key, and SaveLicenseInfo
            // later deletes and sets values under Client and Server.
            RegistryBackend.CreateKey("Software\\Briririo\\LicenseKey\\Client");
            RegistryBackend.CreateKey("Software\\Briririo\\LicenseKey\\Server");

            // The key text replaces any earlier upload file and is then handed to AddLicense by
            // path.
            StreamWriter sw = new StreamWriter(sUploadFilePath);
            sw.Write(sLicenseKey);
            sw.Close();

            AddLicense(sUploadFilePath);
        }

        /// <summary>
        /// Record the specified license in the system.  The XML document format and structure
        /// are stored in a new document and validated.  If the validationis successful, then the keys
        /// are written to the configuration file.  It also preserves the current license file in
        /// both a backup file and in the backup registry folder.
        /// </summary>
        /// <param name="sLicenseKey"> Full path to a license file.</param>
        public void AddLicense(string sLicenseKey)
        {
            // Run first so an empty license file exists for the backup copy below, since
            // UploadLicense has just deleted it.
            LoadXMLLicenseFile(false);


            long lRetCode = 0;
            bool bSuccess = false;

            //
            //  Copy the current license file into the install location and give
            //  it a different name.  This backup file serve as a temporary placeholder
            //  for TO current license file when a new file is being added or updated.
            //
            StringBuilder sbBackupLicenseFile = new StringBuilder();
            sbBackupLicenseFile.Append(DirectoryHelper.getInstallDir());
            sbBackupLicenseFile.Append(BACKUP_LICENSE_FILE_NAME);
            // The backup of the incoming file sits next to it. For UploadLicense that is the
            // install dir, where DeleteLicense expects it.
            StringBuilder sbBackupNewLicenseFile = new StringBuilder(System.IO.Path.GetDirectoryName(sLicenseKey));
            sbBackupNewLicenseFile.Append(@"\Newlicnse_bu.xml");

            //
            //  Copy the current files to the backup file names.
            //
            System.IO.File.Copy(m_sbLicenseFile.ToString(), sbBackupLicenseFile.ToString(), true);
            // Taken before FilterDuplicates rewrites the incoming file, so the copy-back after
            // success restores the caller's original content.
            System.IO.File.Copy(sLicenseKey, sbBackupNewLicenseFile.ToString(), true);


            // Must be loaded before LoadXMLLicenseFile(true), which reads version tags from
            // m_XmlNewLicenseDoc.
            m_XmlNewLicenseDoc = new XmlDocument();
            m_XmlNewLicenseDoc.Load(sLicenseKey);


            //
            //  Load the license file (in it's current state before augmenting it with the new licenses).
            //  The document is loaded into m_xmlLicenseDoc member variable.
            //
            LoadXMLLicenseFile(true);

            //
            //  Check that we don't have a duplicate here on the client
            //
            FilterDuplicates(sLicenseKey);
            //
            //  Load the current license file for merging with the new license file
            //
            DataSet dds1 = new DataSet();
            DataSet dds2 = new DataSet();

            // Both sets are read from disk, so dds2 sees the filtered incoming file.
            dds1.ReadXml(m_sbLicenseFile.ToString());
            dds2.ReadXml(sLicenseKey);


            //
            //  Now copy the new license file to the location of the old license file(merge).
            //  it's okay if targeted role/cap license can't be incorporated into the licence file because
            //  this would not be the first time this would happen since at any given point
            //  in time, the license file may not be all 4 device roles.
            //

            dds1.Merge(dds2);
            dds1.WriteXml(m_sbLicenseFile.ToString());

            //
            //  Reset the XML document to have all four license keys
            //  in it now, since we may have to use it after validating
            //  the license.
            //
            LoadXMLLicenseFile(false);

            //
            //	Verify that the license that was uploaded is valid.
            //
            try
            {
                lRetCode = VerifyLicenseFile();
            }
            catch
            {
                throw new Exception(String.Format("{0}.  BriririoConfiguration.AddLicense.  New license has failed verification reverting to old.", DateTime.Now));
            }

            if (lRetCode == 0)
                bSuccess = true;

            //
            //  If the verification failed, restore the original license file.
            //  

            if (!bSuccess)
            {

                // Restores the previous license file and removes its backup. The reload below
                // brings the members back to match it.
                System.IO.File.Copy(sbBackupLicenseFile.ToString(), m_sbLicenseFile.ToString(), true);
                System.IO.File.Delete(sbBackupLicenseFile.ToString());


                //
                //  Reset the XML document to contain the original license 
                //  file once again.
                //
                LoadXMLLicenseFile(false);

                throw new Exception(String.Format("{0}.  BriririoConfiguration.AddLicense. License key is invalid.", DateTime.Now));
            }



            //
            //  Perform cleanup, which includes overwriting the license key file
            //  with the new one on the client and deleting the backup 
            //  of the new license file.
            //
            System.IO.File.Copy(sbBackupNewLicenseFile.ToString(), sLicenseKey, true);

            System.IO.File.Delete(sbBackupNewLicenseFile.ToString());
            //
            //  If we make it to here, we know we have not had a failure.
            //  Call the VerifySaveLicenses to save to the registry and
            //  put the system into the proper state.
            //


            if (lRetCode == 0)
            {
                string sErrorMessage = string.Empty;
                // Registry and service changes happen only here, after the merged set passed
                // verification. The message returned in sErrorMessage is discarded.
                lRetCode = VerifySaveLicenses(ref sErrorMessage);
            }
        }

        /// <summary>
        /// Deletes the license files and all license keys
        /// known to the system.
        /// </summary>
        /// <returns></returns>
        public bool DeleteLicense()
        {

            try
            {
                // Deletion stops at the first step that throws and then returns false. Files that
                // are already absent do not throw.
                System.IO.File.Delete(DirectoryHelper.getInstallDir() + LICENSE_FILE_NAME);
                System.IO.File.Delete(DirectoryHelper.getInstallDir() + @"\upload_license.xml");
                System.IO.File.Delete(DirectoryHelper.getInstallDir() + BACKUP_LICENSE_FILE_NAME);
                System.IO.File.Delete(DirectoryHelper.getInstallDir() + @"\Newlicnse_bu.xml");
                // AutoConfig and siteGUID are read from this key. RoleCap and the LicenseClient
                // values are not touched here.
                RegistryBackend.DeleteKey("Software\\Briririo\\LicenseKey");
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Retrieves the version of the license at the index provided.
        /// </summary>
        /// <param name="iIndex"> Index of the license whose version is desired </param>
        /// <returns></returns>
        public string GetLicenseVersion(int iIndex)
        {
            string sRetVal = string.Empty;

            LoadXMLLicenseFile(false);

            try
            {
                // Negative indexes and indexes at or past the count both end in the generic error
                // thrown from the catch.
                if (iIndex > m_LicenseCount - 1)
                    throw new Exception(String.Format("{0}.  BriririoConfiguration.GetLicenseVersion  Index out of range Error", DateTime.Now));

                sRetVal = m_sLicenseVersions[iIndex];
            }
            catch
            {
                throw new Exception(String.Format("{0}.  BriririoConfiguration.GetLicenseVersion  Error calling GetCurrentLicenseCount", DateTime.Now));
            }
            return sRetVal;
        }

        /// <summary>
        /// Returns the DateTime type object representing the expiry date of a licensewhich shouldst have
        /// been previously "synched" with the device.
        /// </summary>
        /// <returns> DateTime instance</returns>
        public DateTime GetLicenseExpiry()
        {
            try
            {
                // The Server key is tried first, so when both TDA and TRA licenses are saved, the
                // TDA expiry is returned. The stored text is parsed with the current culture.
                return DateTime.Parse((string)RegistryBackend.GetValue("SOFTWARE\\Briririo\\LicenseKey\\Server", EXPIRY));
            }
            catch
            {
                try
                {
                    return DateTime.Parse((string)RegistryBackend.GetValue("SOFTWARE\\Briririo\\LicenseKey\\Client", EXPIRY));
                }
                catch
                {
                    // Returned when neither key holds a parsable value.
                    return DateTime.Parse("1/1/1001");
                }
            }
        }

        /// <summary>
        /// Gets the V3 license keys.
        /// </summary>
        /// <param name="iCount"> Zero-based index into one of Briririo_LIC_NODE_LIMIT possible positions except for 0 *(TRA) license.</param>
        /// <param name="sRole"> The device role from the license.</param>
        /// <param name="sCap"> The capability string from the license.</param>
        /// <param name="dtExpDate"> The expiry date.</param>
        /// <param name="iNumConn"> The number of concurrent conn.</param>
        /// <param name="sLicenseKey"> The license key.</param>
        /// <param name="sFolic"> Failover license.</param>
        /// <param name="sFODrLic"> Failover-DR license.</param>
        public void GetCurrentInstalledLicenseV3(int iCount,
                                                 out string sRole,
                                                 out string sCap,
                                                 out DateTime dtExpDate,
                                                 out int iNumConn,
                                                 out string sLicenseKey,
                                                 out string sFolic,
                                                 out string sFODrLic)
        {
            // Reloads from disk on every call, which also refreshes the version array checked
            // below.
            LoadXMLLicenseFile(false);

            sCap = string.Empty;
            dtExpDate = new DateTime(1001, 1, 1);
            iNumConn = -1;
            sLicenseKey = string.Empty;
            sFODrLic = string.Empty;
            sFolic = string.Empty;

            // Callers get these defaults, with SYM as the role, when no license is installed or
            // the file failed to load and the count is -1.
            sRole = SYM;

            if (m_LicenseCount <= 0)
                return;

            try
            {
                if (iCount > m_LicenseCount)
                    throw new Exception(String.Format("{0}.  BriririoConfiguration.GetCurrentInstalledLicenseV3  Parameter error, iCount is greater than total license count.", DateTime.Now));

                if (V3 != m_sLicenseVersions[iCount].ToLower())
                    throw new Exception(String.Format("{0}.  BriririoConfiguration.GetCurrentInstalledLicenseV3  Attempting to access a version {1} license in a v3 method.", DateTime.Now, m_sLicenseVersions[iCount].ToLower()));

                XmlNodeList xnl = this.m_XmlLicenseDoc.GetElementsByTagName(LKEY);

                int iIndex = 0;
                string sExpDate = string.Empty;
                bool bFound = false;


                // Nodes are matched by position among lkey elements, the same document order
                // InitVersionArray used for versions.
                foreach (XmlNode xntemp in xnl)
                {
                    if (iIndex == iCount)
                    {
                        bFound = true;
                        foreach (XmlNode xnTagName in xntemp.ChildNodes)
                        {
                            // Tag names are lower-cased before matching, so Key or KEY elements
                            // are read too; unknown tags are ignored.
                            switch (xnTagName.Name.ToLower())
                            {
                                case KEY:
                                    sLicenseKey = xnTagName.InnerText;
                                    break;
                                case CAP:
                                    sCap = xnTagName.InnerText;
                                    break;
                                case ROLE:
                                    sRole = xnTagName.InnerText;
                                    break;
                                case NUMCON:
                                    iNumConn = int.Parse(xnTagName.InnerText);
                                    break;
                                case EXPIRY:
                                    sExpDate = xnTagName.InnerText;
                                    break;
                                case "folic":
                                    sFolic = xnTagName.InnerText;
                                    break;
                                case "fodrlic":
                                    sFODrLic = xnTagName.InnerText;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                        ++iIndex;

                    if (bFound)
                        break;
                }

                // Expiry text is month-day-year separated by hyphens: part 0 is the month, part 1
                // the day, part 2 the year. A missing or differently formatted expiry throws, and
                // the catch passes the exception on unchanged.
                string[] sTemp = sExpDate.Split('-');
                dtExpDate = new DateTime(int.Parse(sTemp[2]), int.Parse(sTemp[0]), int.Parse(sTemp[1]));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the V4 license keys.
        /// </summary>
        /// <param name="iCount"> Zero-based index into one of Briririo_LIC_NODE_LIMIT possible positions except for 0 *(TRA) license.</param>
        /// <param name="sFeature"> The license feature.</param>
        /// <param name="sLicID"> The license ID.</param>
        /// <param name="dtExpDate"> The expiry date.</param>
        /// <param name="sLicenseKey"> The license key.</param>
        /// <param name="oSessionKey"> The session key.</param>
        public void GetCurrentInstalledLicenseV4(int iCount,
                                                out string sFeature,
                                                out string sLicID,
                                                out DateTime dtExpDate,
                                                out string sLicenseKey,
                                                Guid oSessionKey)
        {
            // Unlike the V3 reader, this does not reload the file. It works on whatever the last
            // load left in the members.
            sFeature = string.Empty;
            sLicID = string.Empty;
            dtExpDate = new DateTime();
            sLicenseKey = string.Empty;

            try
            {
                if (iCount > m_LicenseCount)
                    throw new Exception(String.Format("{0}.  BriririoConfiguration.GetCurrentInstalledLicenseV4  Parameter error, iCount is greater than total license count.", DateTime.Now));

                if (V4 != m_sLicenseVersions[iCount].ToLower())
                    throw new Exception(String.Format("{0}.  BriririoConfiguration.GetCurrentInstalledLicenseV4  Attempting to access a version {1} license in a v3 method.", DateTime.Now, m_sLicenseVersions[iCount].ToLower()));

                XmlNodeList xnl = this.m_XmlLicenseDoc.GetElementsByTagName(LKEY);

                int iIndex = 0;
                string sExpDate = string.Empty;
                bool bFound = false;

                foreach (XmlNode xntemp in xnl)
                {
                    if (iIndex == iCount)
                    {
                        bFound = true;

                        foreach (XmlNode xnTagName in xntemp.ChildNodes)
                        {
                            switch (xnTagName.Name.ToLower())
                            {
                                case "feature":
                                    sFeature = xnTagName.InnerText;
                                    break;
                                case "licid":
                                    sLicID = xnTagName.InnerText;
                                    break;
                                case "lickey":
                                    sLicenseKey = xnTagName.InnerText;
                                    break;
                                case EXPIRY:
                                    sExpDate = xnTagName.InnerText;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        ++iIndex;
                    }

                    if (bFound)
                        break;
                }

                string[] sTemp = sExpDate.Split('-');
                dtExpDate = new DateTime(int.Parse(sTemp[2]), int.Parse(sTemp[0]), int.Parse(sTemp[1]));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Tells the caller if the Block license is valid.
        /// </summary>
        /// <param name="oSessionKey"> GUID of the session key.</param>
        /// <returns> True if a valid block is present.</returns>
        public bool HasValidBLK(Guid oSessionKey)
        {
            // Always return true
            return true;
        }

        /// <summary>
        /// Get the license server IP.
        /// </summary>
        /// <returns> The license server ip.</returns>
        public string GetLicenseServerIP()
        {
            try
            {
                return (string)RegistryBackend.GetValue("Software\\Briririo\\LicenseClient", "LicenseServer");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the name of the storage account.
        /// </summary>
        /// <returns> The name of the storage account.</returns>
        public string GetStorageAccountName()
        {
            try
            {
                return (string)RegistryBackend.GetValue("Software\\Briririo\\LicenseClient", "CustomerID");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the storage account password.
        /// </summary>
        /// <returns> The storage account password.</returns>
        public string GetStorageAccountPassword()
        {
            return (string)RegistryBackend.GetValue("Software\\Briririo\\LicenseClient", "StorageAccountPassword");
        }

        /// <summary>
        /// Gets the resource group.
        /// </summary>
        /// <returns> The resource group.</returns>
        public string GetResourceGroup()
        {
            return (string)RegistryBackend.GetValue("Software\\Briririo\\LicenseClient", "ResourceGroup");
        }

        /// <summary>
        /// Gets the name of the VM.
        /// </summary>
        /// <returns> The name of the VM.</returns>
        public string GetVMName()
        {
            return (string)RegistryBackend.GetValue("Software\\Briririo\\LicenseClient", "VMName");
        }

        /// <summary>
        /// Gets the serverrole.
        /// </summary>
        /// <returns> The serverrole as defined by the SERVERROLE enum.</returns>
        public SERVERROLE GetServerrole()
        {
            string sTmpIsCore;
            try
            {
                sTmpIsCore = (string)RegistryBackend.GetValue("Briririo\\Tum\\Server\\Sysid", "Isserver");
            }
            catch
            {
                sTmpIsCore = String.Empty;
            }

            string sTmpIsEdge;
            try
            {
                sTmpIsEdge = (string)RegistryBackend.GetValue("Briririo\\Tum\\Client\\Sysid", "Isclient");
            }
            catch
            {
                sTmpIsEdge = String.Empty;
            }

            // Both values missing or empty gives NOROLE. Only Isclient "yes" gives EDGE, only
            // Isserver "yes" gives CORE, and both "yes" gives SYMMETRIC. Isserver "yes" with
            // Isclient "no" gives NOROLE.
            if (String.IsNullOrEmpty(sTmpIsCore))
            {
                if (sTmpIsEdge.ToLower() == "yes")
                {
                    return SERVERROLE.EDGE;
                }
            }
            else if (String.IsNullOrEmpty(sTmpIsEdge))
            {
                if (sTmpIsCore.ToLower() == "yes")
                {
                    return SERVERROLE.CORE;
                }
            }
            else
            {
                if (sTmpIsCore.ToLower() == "yes" &&
                    sTmpIsEdge.ToLower() == "yes")
                {
                    return SERVERROLE.SYMMETRIC;
                }
            }

            return SERVERROLE.NOROLE;


        }

        /// <summary>
        /// Gets a value indicating whether [automatic configuration] 
        /// </summary>
        /// <returns> 0 if not closed.</returns>
        public int GetAutoConfig()
        {
            int isAuto = 0;
            try
            {
                // A missing value converts to 0, and a non-numeric one throws into the empty
                // catch, which also gives 0.
                isAuto = Convert.ToInt32(RegistryBackend.GetValue("Software\\Briririo\\LicenseKey", "AutoConfig"));
            }
            catch { }

            return isAuto;
        }

        /// <summary>
        /// Sets the reg entries when connect to box catepult.
        /// </summary>
        /// <param name="autoConfig"> if set to <c>true</c> [auto configuration].</param>
        /// <returns> success.</returns>
        public bool SetAutoConfigRegEntries(int autoConfig)
        {
            try
            {
                RegistryBackend.SetValue("Software\\Briririo\\LicenseKey", "AutoConfig", autoConfig);
            }
            catch { return false; }

            return true;
        }

        /// <summary>
        /// Sets the intended role.
        /// </summary>
        /// <param name="role"> The role.</param>
        public void SetIntendedRole(string role)
        {
            string tempRole = (string)RegistryBackend.GetValue("Software\\Briririo\\LicenseClient", "IntendedRole");

            if (String.IsNullOrWhiteSpace(tempRole))
            {
                tempRole = role;
            }
            else
            {
                string existingRoles = tempRole;
                // The legacy "symmetric" entry is expanded only for the membership test. The
                // stored text keeps its old form plus any appended role.
                if (tempRole.Contains("symmetric")) // Handle old format which contains symetric.
                {
                    existingRoles = tempRole.Replace("symmetric", "core|edge"); //convert to new format.
                }

                // The comparison ignores case. Stored "core" with role "edge" becomes "core|edge";
                // stored "symmetric" with role "edge" is written back unchanged.
                if (!Array.Exists(existingRoles.Split('|'), r => r.ToLower() == role.ToLower()))
                {
                    // append the role to whatever exists
                    tempRole = String.Concat(tempRole, "|", role);
                }
            }
            RegistryBackend.SetValue("Software\\Briririo\\LicenseClient", "IntendedRole", tempRole);
            // The client service is restarted on every call, even when the value did not change.
            ServiceControl.SendServiceAction("LMCService", SERVICE_COMMANDS.RESTART);
        }


        /// <summary>
        /// Gets the intended role.
        /// </summary>
        /// <returns> Returns the server role(s) like core,edge,core|edge.</returns>
        public string[] GetIntendedRole()
        {
            string returnValue = String.Empty;
            try
            {
                returnValue = (string)RegistryBackend.GetValue("Software\\Briririo\\LicenseClient", "IntendedRole");
                if (String.IsNullOrWhiteSpace(returnValue))
                {
                    returnValue = String.Empty;
                }
                else if (returnValue.Contains("symmetric")) // Handle old format which contains symetric.
                {
                    returnValue = returnValue.Replace("symmetric", "core|edge"); //convert to new format
                }
            }
            catch { }

            // An empty or missing value yields a one-element array holding an empty string, not an
            // empty array. "core|symmetric" becomes core, core, edge.
            return returnValue.Split('|');
        }


        /// <summary>
        /// Determines whether License Manager Server has been installed on AWS/Azure/Cloud server.
        /// </summary>
        /// <returns> true when license manager server address and Customerid is configured.</returns>
        public bool IsLMSLicenseModel()
        {
            // Both the server address and the customer ID must be non-empty for true.
            string licenseServerIP = GetLicenseServerIP();
            string custID = GetStorageAccountName();

            if (String.IsNullOrEmpty(licenseServerIP) || String.IsNullOrEmpty(custID))
            {
                return false;
            }

            return true;
        }


        public bool IsSkuConfiguredOnLms(String serverNameorIp, String storageAccountName, out string status)
        {
            //use https by default.
            using (HttpClient httpClient = new HttpClient())
            {
                string RESTCallURL = String.Format("https://{0}:443/lms/", serverNameorIp);//use https by default.

                httpClient.BaseAddress = new Uri(RESTCallURL);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                //Need to addd + for this to work.
                storageAccountName = storageAccountName.Replace("+", "%2B");
                // '+' is replaced with %2B because a literal plus in a query string decodes as a
                // space. The escaped form is what gets saved as CustomerID below.
                Task<HttpResponseMessage> responseHandler = null;
                try
                {
                    responseHandler = httpClient.GetAsync($"api/v1/license?san={storageAccountName}");
                }
                catch (Exception)
                {
                }


                if (responseHandler == null)
                {
                    status = "Unable to contact the License Manager Server. Check if the IP/HostName is correct and reachable.";
                    return true;
                }

                if (!responseHandler.Result.IsSuccessStatusCode)
                {
                    status = "Please enter the account password and Virtual Machine details to configure license.";
                    return false;
                }
                else
                {
                    RegistryBackend.CreateKey("Software\\Briririo\\LicenseClient");
                    RegistryBackend.SetValue("Software\\Briririo\\LicenseClient", "LicenseServer", serverNameorIp);
                    RegistryBackend.SetValue("Software\\Briririo\\LicenseClient", "CustomerID", storageAccountName);
                    // The client service is switched to automatic start and restarted only after
                    // the server accepted the account. The registry values are already written if
                    // either step throws.
                    if (ReconfigureService("LMCService", ServiceStartType.SERVICE_AUTO_START) != 0)
                    {
                        throw new Exception("Unable to reconfigure License Manager Client Service to Automatic.");
                    }

                    if (!ServiceControl.SendServiceAction("LMCService", SERVICE_COMMANDS.RESTART))
                    {
                        throw new Exception("Unable to Start License Manager Client Service");
                    }
                    else
                    {
                        m_log.WriteEntry(string.Format("Set License Server Information successfully."));
                        status = "This instance successfully registered with an existing Licensing server.";

                        return true;
                    }
                }
            }
        }

        public string ExecutePowershellScript(string psScript)
        {
            string status = String.Empty;
            try
            {
                using (PowerShell PowerShellinst = PowerShell.Create())
                {
                    PowerShellinst.AddScript(psScript);
                    // Only the last output object survives. A script with no output, or one that
                    // throws, gives an empty string.
                    foreach (PSObject outputItem in PowerShellinst.Invoke()) // stores results in this PSObject
                    {
                        status = outputItem.BaseObject.ToString();
                    }
                }
            }
            catch (Exception)
            {
                status = String.Empty;
            }

            return status;

        }

        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI whose path is percent-escaped, so it is unescaped before
                // taking the directory; for example, %20 becomes a space again.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        public string GetSkuFromPowerShell(string ipaddress, String storageAccountName, String storageAccountPassword, String subscriptionId, String resourceGroup, String vmName)
        {
            string status = String.Empty;
            try
            {
                // The template is read with the system default code page, and its placeholders are
                // replaced by plain text substitution.
                string psScript = $"{System.IO.File.ReadAllText(AssemblyDirectory + "\\GetSkuFromAzure.ps1", Encoding.Default)}";

                psScript = psScript.Replace("<uname>", storageAccountName);
                psScript = psScript.Replace("<password>", storageAccountPassword);
                psScript = psScript.Replace("<subscriptionId>", subscriptionId);
                psScript = psScript.Replace("<rgname>", resourceGroup);
                psScript = psScript.Replace("<vmname>", vmName);

                status = ExecutePowershellScript(psScript);
            }
            catch (Exception)
            {
                throw;
            }


            return status;
        }


        public string CreateAzureStorage(String storageAccountName, String storageAccountPassword, String subscriptionId, String resourceGroup, String vmName, String customerId)
        {
            string status = String.Empty;
            try
            {
                // Same template scheme as GetSkuFromPowerShell, with an extra <cstname>
                // placeholder.
                string psScript = $"{System.IO.File.ReadAllText(AssemblyDirectory + "\\StorageAccount.ps1", Encoding.Default)}";

                psScript = psScript.Replace("<uname>", storageAccountName);
                psScript = psScript.Replace("<password>", storageAccountPassword);
                psScript = psScript.Replace("<subscriptionId>", subscriptionId);
                psScript = psScript.Replace("<rgname>", resourceGroup);
                psScript = psScript.Replace("<vmname>", vmName);
                psScript = psScript.Replace("<cstname>", customerId);

                status = ExecutePowershellScript(psScript);
            }
            catch (Exception)
            {
                throw;
            }


            return status;
        }


        public bool AddLicenseServerInfo(String ipaddress, string storageAccountName, string storageAccountPassword, string resourceGroup, string vmName, string vmSKU, out string errorString)
        {
            errorString = String.Empty;

            using (HttpClient httpClient = new HttpClient())
            {
                string RESTCallURL = String.Format("https://{0}:443/lms/", ipaddress);//use https by default.

                httpClient.BaseAddress = new Uri(RESTCallURL);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                LicenseConfigParams config = new LicenseConfigParams { SKU = vmSKU, ResourceGroupName = resourceGroup, StorageAccountName = storageAccountName, VmName = vmName };
                Task<HttpResponseMessage> responseHandler = null;
                try
                {
                    responseHandler = httpClient.PostAsync("api/v1/license", new StringContent(new JavaScriptSerializer().Serialize(config), Encoding.UTF8, "application/json"));
                }
                catch (Exception)
                {
                    errorString = "Error sending request to the License Server.";
                    return false;
                }


                if (responseHandler == null)
                {
                    errorString = "Failed to get response from License Server.";
                    return false;
                }

                if (!responseHandler.Result.IsSuccessStatusCode)
                {
                    errorString = responseHandler.Result.ReasonPhrase;
                    return false;
                }
                else
                {
                    // create reg entries "LicenseClient" at proper location.. and add ip address , storage account info there.

                    string encryptedPassword = LMCryptoProvider.Instance.Encrypt(storageAccountPassword);
                    // Only the password is encrypted before storage, and GetStorageAccountPassword
                    // returns the stored form as it is.
                    RegistryBackend.CreateKey("Software\\Briririo\\LicenseClient");
                    RegistryBackend.SetValue("Software\\Briririo\\LicenseClient", "LicenseServer", ipaddress);
                    RegistryBackend.SetValue("Software\\Briririo\\LicenseClient", "CustomerID", storageAccountName);
                    RegistryBackend.SetValue("Software\\Briririo\\LicenseClient", "StorageAccountPassword", encryptedPassword);
                    RegistryBackend.SetValue("Software\\Briririo\\LicenseClient", "ResourceGroup", resourceGroup);
                    RegistryBackend.SetValue("Software\\Briririo\\LicenseClient", "VMName", vmName);
                }
            }
            // Runs only after a successful response. A failure here throws with the LicenseClient
            // values already saved.
            if (ReconfigureService("LMCService", ServiceStartType.SERVICE_AUTO_START) != 0)
            {
                throw new Exception("Unable to reconfigure License Manager Client Service to Automatic.");
            }

            if (!ServiceControl.SendServiceAction("LMCService", SERVICE_COMMANDS.RESTART))
            {
                throw new Exception("Unable to Start License Manager Client Service");
            }
            else
            {
                m_log.WriteEntry(string.Format("Set License Server Information successfully.", DateTime.Now));
                return true;
            }
        }


        public bool AddStorageAccountInfo(String ipaddress, string storageAccountUrl, string storageAccountUserName, string key, string shareName)
        {
            string errorString = string.Empty;
            using (HttpClient httpClient = new HttpClient())
            {
                string RESTCallURL = String.Format("https://{0}:443/lms/", ipaddress);//use https by default.

                httpClient.BaseAddress = new Uri(RESTCallURL);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // The suffix is appended here, so the argument is the account name alone: "acct"
                // becomes "acct.file.core.windows.net".
                StorageAccountConfigParams config = new StorageAccountConfigParams { StorageAccountUrl = storageAccountUrl + ".file.core.windows.net", StorageAccountUserName = storageAccountUserName, StorageAccountKey = key, ShareName = shareName };
                Task<HttpResponseMessage> responseHandler = null;
                try
                {
                    responseHandler = httpClient.PostAsync("api/v1/storage", new StringContent(new JavaScriptSerializer().Serialize(config), Encoding.UTF8, "application/json"));
                }
                catch (Exception)
                {
                    return false;
                }


                if (responseHandler == null)
                {
                    return false;
                }

                if (!responseHandler.Result.IsSuccessStatusCode)
                {
                    errorString = responseHandler.Result.ReasonPhrase;
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }



        /// <summary>
        /// Gets the license and store license related info in registry on client if license is sync on server
        /// and successfully gathered license for this site.
        /// </summary>
        /// <param name="lmsAddress"> lmc server address.</param>
        /// <param name="customerID"> customer id.</param>
        /// <param name="siteGUID"> Site guid.</param>
        /// <param name="role"> device role.</param>
        /// <param name="errorString"> errorstring in case operation is not successfull.</param>
        /// <returns> returns true in case operation is successfull otherwise false.</returns>
        public bool RegisterSiteWithLMS(string lmsAddress, string customerID, string siteGUID, string role, out string errorString)
        {
            // The error string stays ERROR_UNKNOWN_EXCEPTION unless a case below recognises the
            // failure, and the catch tests for that exact value. The SecurityProtocol setting just
            // below is process-wide and applies to every later HttpWebRequest in this process.
            errorString = "ERROR_UNKNOWN_EXCEPTION";

            //TLS 1.2 by default
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            string hostName = Dns.GetHostName();
            string ipv4Address = GetIpv4Address(hostName);
            // The local host name and its last IPv4 address are reported to the server along with
            // the site details.
            string licenseUrl = string.Format("https://{0}/lms/api/v1/license?custid={1}&siteguid={2}&role={3}&hostname={4}&ip={5}", lmsAddress, customerID, siteGUID, role, hostName, ipv4Address);

            HttpWebResponse response = null;

            try
            {
                HttpWebRequest request = WebRequest.Create(new Uri(licenseUrl)) as HttpWebRequest;

                if (request != null)
                {
                    request.UserAgent = "License Manager Client";
                    request.KeepAlive = false;
                    request.Timeout = 30000; //30 seconds;

                    // GetResponse throws WebException for error status codes, so reaching the
                    // check below means a success status.
                    response = request.GetResponse() as HttpWebResponse;

                    if (request.HaveResponse && response != null)
                    {
                        errorString = "SUCCESS_VALIDATE_LICENSE";
                        //
                        // save Registry entries for "LicenseClient" key, which will be used for license check if client is created automatically from LMS.
                        //
                        RegistryBackend.CreateKey("Software\\Briririo\\LicenseClient");
                        RegistryBackend.SetValue("Software\\Briririo\\LicenseClient", "LicenseServer", lmsAddress);
                        RegistryBackend.SetValue("Software\\Briririo\\LicenseClient", "CustomerID", customerID);
                        return true;
                    }
                    else
                    {
                        errorString = "ERROR_LICENSESERVER_NOTFOUND";
                    }
                }
            }
            catch (WebException we)
            {
                SocketException socketException = we.InnerException as SocketException;

                if (socketException != null)
                {
                    // A timeout or refused connection maps to not found; other socket errors fall
                    // through to the response checks.
                    switch (socketException.SocketErrorCode)
                    {
                        case SocketError.TimedOut:
                        case SocketError.ConnectionRefused:
                            errorString = "ERROR_LICENSESERVER_NOTFOUND";
                            break;
                    }
                }

                if (errorString == "ERROR_UNKNOWN_EXCEPTION")
                {
                    if (we.Response != null)
                    {
                        using (HttpWebResponse resp = (HttpWebResponse)we.Response)
                        {
                            if (resp.StatusCode == HttpStatusCode.NotFound)
                            {
                                errorString = "ERROR_LICENSESERVER_NOTFOUND";
                            }
                            else
                            {
                                // For other HTTP errors, the Message field of the server's JSON
                                // body becomes the error string.
                                Stream dataStream = we.Response.GetResponseStream();

                                if (dataStream != null)
                                {
                                    dynamic dynJson = JsonConvert.DeserializeObject(new StreamReader(dataStream).ReadToEnd());
                                    errorString = dynJson["Message"];
                                }
                            }
                        }
                    }
                    else if (we.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        errorString = "ERROR_LICENSESERVER_NOTFOUND";
                    }
                }
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }

            return false;
        }

        public async Task<(string[], string)> GetCloudManagerAccounts(object accessToken)
        {
            string[] result = null;
            CMAccountInfo[] accountInfo = null;
            string errorMessage = string.Empty;

            try
            {
                string url = "https://accounts-proxy.example/api/GetAccounts";
                using (HttpClient client = new HttpClient())
                {
                    // The token is sent as the raw body text produced by its ToString.
                    HttpResponseMessage response = await client.PostAsync(url, new StringContent(accessToken.ToString(), Encoding.UTF8, "application/json"));

                    response.EnsureSuccessStatusCode();

                    accountInfo = JsonConvert.DeserializeObject<CMAccountInfo[]>(
                        await response.Content.ReadAsStringAsync());

                    // An empty or missing list returns a null array with a message; null entries
                    // in a non-empty list are dropped.
                    if (accountInfo == null || accountInfo.Length == 0)
                    {
                        errorMessage = "Unable to fetch account info from Cloud Manager Server. Please validate output from Cloud Manager API server.";
                        return (result, errorMessage);
                    }

                    result = accountInfo.Where(x => x != null).Select(x => $"Id:{x.accountPublicId}, Name: {x.accountName}").ToArray();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a non-success status from EnsureSuccessStatusCode,
                // returns a null array and the exception text.
                errorMessage = ex.Message;
                if (ex.InnerException != null)
                {
                    errorMessage += " Details: " + ex.InnerException.Message;
                }
            }

            return (result, errorMessage);
        }


        public async Task<(bool, string)> SetAccountToLMS(string accountName)
        {
            bool isSuccess = false;
            string errorMessage = string.Empty;

            HttpResponseMessage response = null;
            try
            {
                string url = "https://127.0.0.1/lms/api/v1/config/galdalor/cmaccount?";
                string queryParams = $"accountName={accountName}";
                HttpContent content = new StringContent(queryParams, Encoding.UTF8, "application/json");

                using (HttpClient client = new HttpClient())
                {

                    // The account name travels both in the query string and as the body text, and
                    // the request goes to the local LMS.
                    response = await client.PostAsync(url + queryParams, content);

                    if (response.IsSuccessStatusCode)
                    {
                        isSuccess = true;
                    }
                    else
                    {
                        isSuccess = false;
                        // On a non-success status, the response body becomes the error message.
                        errorMessage = response.Content.ReadAsStringAsync().Result;
                    }
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
                errorMessage = ex.Message;
                if (ex.InnerException != null)
                {
                    errorMessage += ex.InnerException.Message;
                }
            }

            return (isSuccess, errorMessage);
        }


        /// <summary> 
        /// Initializes the license version array.
        /// </summary>
        /// <param name="bNewFile"> Whether or not to target the new license version array as opposed to the current/old version array.</param>
        /// <returns></returns>
        private long InitVersionArray(bool bNewFile)
        {
            long lRetVal = 0;
            try
            {
                int index = 0;

                // Versions are counted over every version element in the document, in document
                // order. That is the order the lkey readers index by. A fifth version element
                // throws, and the catch marks the counts -1.
                foreach (XmlNode xntemp in this.m_XmlLicenseDoc.GetElementsByTagName(VERSION))
                {
                    this.m_sLicenseVersions[index] = xntemp.InnerText;
                    index++;
                }
                // Slots past the count keep values from earlier loads, so index only below
                // m_LicenseCount.
                this.m_LicenseCount = index;

                if (bNewFile)
                {
                    // Allocated on first use only; like the current array, it is not cleared
                    // between loads.
                    if (null == this.m_sNewLicenseVersions)
                        this.m_sNewLicenseVersions = new string[LICENSE_NODE_LIMIT];

                    index = 0;

                    foreach (XmlNode xntemp in this.m_XmlNewLicenseDoc.GetElementsByTagName(VERSION))
                    {
                        this.m_sNewLicenseVersions[index] = xntemp.InnerText;
                        index++;
                    }

                    m_NewLicenseCount = index;
                }
            }
            catch
            {
                this.m_log.WriteEntry(String.Format("{0}. LicenseConfiguration.InitVersionArray Error initializing the Version array.", DateTime.Now));

                if (bNewFile)
                {
                    m_NewLicenseCount = -1;
                }
                m_LicenseCount = -1;
                lRetVal = -1;
            }
            return lRetVal;
        }

        /// <summary>
        /// Gets the attribute value.
        /// </summary>
        /// <param name="xmlNode"> XmlNode instance, not name of the File.</param>
        /// <param name="sTagName"> Name of the tag.</param>
        /// <returns> Value of the string.</returns>
        private string GetAttrValue(XmlNode xmlNode, string sTagName)
        {
            string sRetVal = string.Empty;
            try
            {
                XmlNode xnItem = null;
                // Looks only at a direct child element with that name. Missing tags and XPath
                // errors give an empty string, never null.
                xnItem = xmlNode.SelectSingleNode(sTagName);

                if (xnItem == null)
                    return sRetVal;

                sRetVal = xnItem.InnerText;

                if (sRetVal == null)
                    sRetVal = string.Empty;
            }
            catch
            {
                sRetVal = string.Empty;
            }

            return sRetVal;
        }

        /// <summary>
        /// Gets the device role cap.
        /// </summary>
        /// <returns> Returns the role and capability string.</returns>
        private string GetDeviceRoleCap()
        {
            string sTemp = string.Empty;

            try
            {
                // Set before the read so that a throwing registry call still returns "Not
                // Defined".
                sTemp = "Not Defined";

                sTemp = (string)RegistryBackend.GetValue("software\\Briririo", "RoleCap");

                if (sTemp == null)
                    sTemp = "Not Defined";
            }
            catch
            {
                m_log.WriteEntry(String.Format("{0}.  BriririoConfiguration.GetDeviceRoleCap.  Error. ", DateTime.Now));
            }

            return sTemp;
        }

        private void FilterDuplicates(string sLicenseKey)
        {
            // Removes from the incoming document every lkey whose key, cap, role, numcon, version
            // and expiry all equal those of an installed lkey. Comparison is exact and
            // case-sensitive, so a key differing only in expiry is kept and merged as a separate
            // entry.
            string[] sFilterDups = new string[LICENSE_NODE_LIMIT];
            int dupCounter = 0;

            XmlNodeList xnlcurrent = this.m_XmlLicenseDoc.GetElementsByTagName(LKEY);
            XmlNodeList xnlnew = this.m_XmlNewLicenseDoc.GetElementsByTagName(LKEY);

            string[,] stringArrayCurrent = new string[xnlcurrent.Count, 6];
            string[,] stringArrayNew = new string[xnlnew.Count, 6];
            int count = 0;
            foreach (XmlNode xntemp in xnlcurrent)
            {
                stringArrayCurrent[count, 0] = GetAttrValue(xntemp, KEY);
                stringArrayCurrent[count, 1] = GetAttrValue(xntemp, CAP);
                stringArrayCurrent[count, 2] = GetAttrValue(xntemp, ROLE);
                stringArrayCurrent[count, 3] = GetAttrValue(xntemp, NUMCON);
                stringArrayCurrent[count, 4] = GetAttrValue(xntemp, VERSION);
                stringArrayCurrent[count, 5] = GetAttrValue(xntemp, EXPIRY);
                count++;
            }

            count = 0;
            foreach (XmlNode xntemp in xnlnew)
            {
                stringArrayNew[count, 0] = GetAttrValue(xntemp, KEY);
                stringArrayNew[count, 1] = GetAttrValue(xntemp, CAP);
                stringArrayNew[count, 2] = GetAttrValue(xntemp, ROLE);
                stringArrayNew[count, 3] = GetAttrValue(xntemp, NUMCON);
                stringArrayNew[count, 4] = GetAttrValue(xntemp, VERSION);
                stringArrayNew[count, 5] = GetAttrValue(xntemp, EXPIRY);
                count++;
            }

            int[] hitCount = new int[xnlnew.Count];
            bool isDuplicate = true;

            // The inner loop stops at the first match, so each incoming node is recorded at most
            // once.
            for (int i = 0; i < xnlnew.Count; i++)
            {
                for (int j = 0; j < xnlcurrent.Count; j++)
                {
                    isDuplicate = true;
                    if (stringArrayNew[i, 0] != stringArrayCurrent[j, 0])
                    {
                        isDuplicate = false;
                    }
                    if (stringArrayNew[i, 1] != stringArrayCurrent[j, 1])
                    {
                        isDuplicate = false;
                    }
                    if (stringArrayNew[i, 2] != stringArrayCurrent[j, 2])
                    {
                        isDuplicate = false;
                    }
                    if (stringArrayNew[i, 3] != stringArrayCurrent[j, 3])
                    {
                        isDuplicate = false;
                    }
                    if (stringArrayNew[i, 4] != stringArrayCurrent[j, 4])
                    {
                        isDuplicate = false;
                    }
                    if (stringArrayNew[i, 5] != stringArrayCurrent[j, 5])
                    {
                        isDuplicate = false;
                    }

                    if (isDuplicate)
                    {
                        sFilterDups[dupCounter] = stringArrayNew[i, 0];
                        dupCounter++;
                        break;
                    }
                }
            }

            try
            {
                XmlNode xn;
                XmlElement root = m_XmlNewLicenseDoc.DocumentElement;

                foreach (string Str in sFilterDups)
                {
                    if (Str == null)
                        continue;

                    // The node is found by key text through an absolute path, so the incoming root
                    // must be lkeyfile.
                    xn = root.SelectSingleNode(@"/lkeyfile/lkey[key='" + Str + "']");
                    xn.ParentNode.RemoveChild(xn);
                }

                // Only reached when every removal succeeded. On any failure the incoming file
                // stays unfiltered, and AddLicense merges it as it is.
                m_XmlNewLicenseDoc.Save(sLicenseKey);
            }
            catch (Exception e)
            {
                string sTmp = e.Message;
            }
        }

        /// <summary>
        /// Closes the license file and reloads it.  Is necessary when writing to the file
        /// programmatically, as opposed to user-loaded license file.
        /// </summary>
        /// <returns></returns>
        private long LoadXMLLicenseFile(bool bNewFile)
        {
            long lRetVal = 0;
            try
            {
                // Creates a file holding only the lkeyfile root, so later loads, copies and
                // DataSet reads always find a file. Close writes the end of the open root element.
                if (!System.IO.File.Exists(m_sbLicenseFile.ToString()))
                {
                    //
                    //  create the file
                    //
                    XmlTextWriter writer = new XmlTextWriter(this.m_sbLicenseFile.ToString(), System.Text.Encoding.UTF8);
                    writer.Formatting = System.Xml.Formatting.Indented;
                    writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                    writer.WriteStartElement("lkeyfile");
                    writer.Close();
                }

                this.m_XmlLicenseDoc.Load(this.m_sbLicenseFile.ToString());


                //
                //	Verify that the server role AND capability are valid ones for the product.  Reason for this is because we can potentially
                //	have more than one role key or capability key in the license file IF one or more keys
                //	are invalid.
                //
                InitDeviceRoleCap(bNewFile);

                // InitDeviceRoleCap only resets the role/cap arrays; VerifyLicenseFile is what
                // fills them. The return value is InitVersionArray's, or -1 on any load or parse
                // failure.
                lRetVal = InitVersionArray(bNewFile);
            }
            catch
            {
                lRetVal = -1;
            }
            return lRetVal;
        }

        /// <summary>
        /// Determines if the firmware license types we have on the device at present
        /// can be augmented to allow the device advancement to an upgraded role state
        /// if new license keys are uploaded.
        /// </summary>
        /// <returns></returns>
        private bool isLicenseUpgradeable()
        {
            bool bTDAFlag = false;
            bool bTRAFlag = false;
            bool bFaFlag = false;
            bool bTeaFlag = false;

            //
            //  Start to be suspicious of NO role and go
            //  from here
            //
            string sRoleFromCurrentKeys = string.Empty;
            string sRoleCurrent = string.Empty;
            string sCapCurrent = string.Empty;


            // Reads the RoleCap value saved by the last successful SaveLicenseInfo, a string such
            // as "TRA:DAFO". During AddLicense this still holds the previous state, because it is
            // rewritten only after verification passes.
            sRoleCurrent = GetDeviceRoleCap();

            // The fallback "Not Defined" has no colon, so the role stays empty and the device
            // counts as having no license installed.
            int iPos = sRoleCurrent.IndexOf(':');

            if (iPos != -1)
            {
                sRoleFromCurrentKeys = sRoleCurrent.Substring(0, iPos);
                sCapCurrent = sRoleCurrent.Substring(iPos + 1, (sRoleCurrent.Length - (iPos + 1)));
            }

            //  A license has not been installed
            //  Then we're okay.
            //
            if (0 == sRoleFromCurrentKeys.Length)
                return true;

            // These Contains calls depend on InitDeviceRoleCap having set every cell to an empty
            // string rather than null.
            if (m_szRoleCap[0, 0].Contains(FO) || m_szRoleCap[0, 1].Contains(FO))
                bFaFlag = true;

            if (m_szRoleCap[0, 0].Contains(TEA) || m_szRoleCap[0, 1].Contains(TEA))
                bTeaFlag = true;

            //
            //	If BOTH are not TRA and TDA
            //	determine if there is a TRA or TDA
            //
            if (!(m_szRoleCap[1, 0] == TRA && m_szRoleCap[1, 1] == TDA))
            {
                // Flags are set only when the two role columns are not exactly TRA and TDA in
                // either order. With both present, neither flag is set and the role checks below
                // cannot reject. With TDA in one column and the other column empty, only bTDAFlag
                // is set.
                if (!(m_szRoleCap[1, 1] == TRA && m_szRoleCap[1, 0] == TDA))
                {
                    if (m_szRoleCap[1, 0] == TDA || m_szRoleCap[1, 1] == TDA)
                        bTDAFlag = true;

                    if (m_szRoleCap[1, 0] == TRA || m_szRoleCap[1, 1] == TRA)
                        bTRAFlag = true;
                }
            }

            //	If we're installing another license of the same role,
            //	return false.
            //
            if (sRoleFromCurrentKeys == TRA & bTDAFlag)
                return false;

            // Worked through: a device saved as TDA is rejected when the new set holds TRA without
            // TDA. A device saved as SYM is rejected whenever only one of the two roles is
            // present.
            if (sRoleFromCurrentKeys == TDA & bTRAFlag)
                return false;

            if (sRoleFromCurrentKeys == SYM && (bTDAFlag | bTRAFlag))
                return false;

            // A saved value with nothing after the colon, such as "TRA:", skips every capability
            // check.
            if (sCapCurrent.Length == 0)
                return true;

            // A saved capability containing FO, or TEA below, must also appear in one of the new
            // capabilities. Capabilities can be kept or gained but not dropped.
            if ((sCapCurrent.Contains(FO)) && !bFaFlag)
                return false;

            if ((sCapCurrent.Contains(TEA)) && !bTeaFlag)
                return false;

            // A saved TEA capability also rejects a new set in which TRA appears without TDA.
            if ((sCapCurrent.Contains(TEA)) && bTRAFlag)
                return false;

            // On a software-only install, any FO or TEA capability in the new set is rejected,
            // even when it was already saved.
            PrimeHelper primeHelper = new PrimeHelper();
            if (primeHelper.IsSoftwareOnly() && (bTeaFlag || bFaFlag))
                return false;

            return true;
        }

        /// <summary>
        /// Writes a string to a file.
        /// </summary>
        /// <param name="sFileName"> Name of the file.</param>
        /// <param name="sData"> The data to be written to the file.</param>
        /// <returns> retcode.</returns>
        private long WriteString(string sFileName, string sData)
        {
            long lRetVal = 0;
            StreamWriter sw = new StreamWriter(sFileName);
            try
            {
                try
                {
                    sw.WriteLine(sData);
                    sw.Flush();
                    sw.Close();
                }
                catch
                {
                    m_log.WriteEntry(String.Format("{0}. BriririoConfiguration.SHPCWriteString. Error writing to the StreamWriter instante. Error {1}.", DateTime.Now, Marshal.GetLastWin32Error()));
                    lRetVal = 1;
                }
            }
            catch
            {
                m_log.WriteEntry(String.Format("{0}. BriririoConfiguration.SHPCWriteString. Error opening the file {1}. Error is {2}.", DateTime.Now, sFileName, Marshal.GetLastWin32Error()));
                lRetVal = 1;
            }
            return lRetVal;
        }

        /// <summary>
        /// Method to read data in from a file.
        /// </summary>
        /// <param name="sFileName"> Name of the file.</param>
        /// <param name="sData"> The data to be written to the file.</param>
        /// <returns> retcode.</returns>
        private long ReadString(string sFileName, ref string sData)
        {
            long dwRet = 0;
            try
            {
                StreamReader sr = new StreamReader(sFileName);
                StringBuilder sb = new StringBuilder();
                string sTmp = string.Empty;

                // Lines are joined without separators, so "ab" and "cd" come back as "abcd".
                while ((sTmp = sr.ReadLine()) != null)
                    sb.Append(sTmp);

                sData = sb.ToString();
            }
            catch
            {
                dwRet = Marshal.GetLastWin32Error();
            }
            return dwRet;
        }

        /// <summary>
        /// Determines whether [is valid license files]
        /// </summary>
        /// <param name="xmlNode"> XML node.</param>
        /// <returns> If valid tags are found.</returns>
        private bool HasValidTags(XmlNode xmlNode)
        {
            //
            //	Retrieve a list of all of the items in the config file
            //
            if (!HasValidAttrValues(xmlNode, VERSION))
                return false;

            // Every node needs all six tags. Most may be empty, but version must be v3, v4 or
            // empty, and role must be one of the six known roles.
            if (!HasValidAttrValues(xmlNode, KEY))
                return false;

            if (!HasValidAttrValues(xmlNode, CAP))
                return false;

            if (!HasValidAttrValues(xmlNode, ROLE))
                return false;

            if (!HasValidAttrValues(xmlNode, NUMCON))
                return false;

            if (!HasValidAttrValues(xmlNode, EXPIRY))
                return false;

            return true;
        }

        /// <summary>
        /// Initializes the device role cap.
        /// </summary>
        /// <param name="bNewFile"> if set to <c>true</c> [b new file].</param>
        private void InitDeviceRoleCap(bool bNewFile)
        {
            int index = 0;

            //
            //	Keep track of how many keys.
            //
            index = 0;
            // Cells are set to empty strings rather than left null, because later code calls
            // Contains and Length on them and compares them with string.Empty.
            for (; index < LICENSE_NODE_LIMIT / 2; ++index)
            {
                for (int jndex = 0; jndex < LICENSE_NODE_LIMIT / 2; ++jndex)
                    m_szRoleCap[jndex, index] = string.Empty;
            }

            index = 0;
            for (; index < LICENSE_NODE_LIMIT / 2; ++index)
                m_failoverRole[index] = string.Empty;

            // Stays NotConfigured until IsValidRoleCap overwrites it.
            m_sDeviceRoleCap = "NotConfigured";


            if (bNewFile)
            {
                if (null == m_saNewBriririoRoleCap)
                    m_saNewBriririoRoleCap = new string[LICENSE_NODE_LIMIT / 2, LICENSE_NODE_LIMIT / 2];

                if (null == m_NewfailoverRole)
                    m_NewfailoverRole = new string[LICENSE_NODE_LIMIT / 2];

                index = 0;
                for (; index < LICENSE_NODE_LIMIT / 2; ++index)
                {
                    for (int jndex = 0; jndex < LICENSE_NODE_LIMIT / 2; ++jndex)
                        m_saNewBriririoRoleCap[jndex, index] = string.Empty;
                }

                index = 0;
                for (; index < LICENSE_NODE_LIMIT / 2; ++index)
                    m_NewfailoverRole[index] = string.Empty;
            }
        }

        /// <summary>
        /// VerifyLicenseFile streagthens the test case for valid roles and capabilities since
        /// a license can have more than one role, i.e. TRA and DAFO and TDA in the file(technically).
        /// </summary>
        /// <returns> 0 for valid/success;1 for invalid.</returns>
        private long VerifyLicenseFile()
        {
            // Works on m_XmlLicenseDoc as last loaded, not on the file on disk. Each call first
            // empties the role/cap and failover arrays, then refills them from the lkey nodes, so
            // those members reflect only the most recent verification.
            long numTags = 0;
            XmlDocument xmldoc = new XmlDocument();

            //
            //	Retrieve a list of all of the items in the config file
            //
            XmlNodeList xnl = null;

            //
            //	Initialize the member variables which are used and modified
            //
            InitDeviceRoleCap(false);

            try
            {
                xnl = m_XmlLicenseDoc.GetElementsByTagName(LKEY);
            }
            catch (System.Xml.XPath.XPathException)
            {
                return -1;
            }

            // A document with no lkey elements fails, including the freshly created file that
            // holds only an empty lkeyfile root.
            if (0 >= xnl.Count)
                return -1;

            // More than four lkey nodes fails verification. After a merge, three installed keys
            // plus two new distinct ones gives five, and AddLicense reverts the file.
            numTags = xnl.Count;
            //
            //	If the number of license keys doubles up on the
            //	number of valid device roles per device, it's
            //	wrong!
            //
            if (numTags > LICENSE_NODE_LIMIT)
                return -1;

            // Both indexes restart at column and slot 0 for every verification, because
            // HasValidAttrValues writes at their current values.
            m_iTrcIndex = 0;
            m_iFrIndex = 0;

            foreach (XmlNode xntemp in xnl)
            {
                // Validation and recording happen in one pass. A failing node returns with earlier
                // nodes already written into the arrays; the next call to InitDeviceRoleCap clears
                // them.
                if (!HasValidTags(xntemp))
                {
                    //	Bad tags or repititive tags in same node.
                    return -1;
                }

                // if not first pass, advance the index.
                if (m_szRoleCap[0, m_iTrcIndex] != string.Empty && m_iTrcIndex < 1)
                    m_iTrcIndex++;

                // Same rule for the failover slots. Slot 1 is used once slot 0 holds a role, so
                // LKPRI followed by LKDR-PRI lands in [0] and [1].
                if (m_failoverRole[m_iFrIndex].Length > 0 && m_iFrIndex < 1)
                    m_iFrIndex++;
            }


            //
            //	Now check if the cap and role key combinations are correct.
            //
            if (!IsValidRoleCap())
            {
                return -1;
            }


            //
            //  Check that any current license state is upgradeable. If not error out.
            //  
            if (!isLicenseUpgradeable())
            {
                return -1;
            }


            //
            //	Now verify the license keys with the MAC addresses
            //	and expiration dates.
            //
            if (!HasValidLicenseKeys())
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Determines whether [is valid ROLE].
        /// </summary>
        /// <param name="xmlNode"> StatusConfiguration object instance, this is not file node.</param>
        /// <param name="tagName"> Name of the tag.</param>
        /// <returns> whether or not tag name is valid.</returns>
        private bool HasValidAttrValues(XmlNode xmlNode, string tagName)
        {
            XmlNode node = null;

            // A bare name selects the first direct child element of that name. A missing tag fails
            // validation.
            node = xmlNode.SelectSingleNode(tagName);

            if (node == null)
            {
                return false;
            }

            string sNodeValue = node.InnerText;

            // This is an exact-case match, so "V4" is rejected here even though the getters
            // lower-case the stored version before comparing.
            if ((tagName == VERSION) && ((sNodeValue != V4) && (sNodeValue != "") && (sNodeValue != V3)))
            {
                return false;
            }

            if (tagName == ROLE)
            {
                if (sNodeValue == TRA || sNodeValue == TDA)
                {
                    this.m_szRoleCap[1, this.m_iTrcIndex] = sNodeValue;

                    // When several nodes share a role, the last one read is the node kept.
                    // HasValidLicenseKeys and SaveBriririoLicenses read keys from these fields,
                    // not from the columns.
                    if (sNodeValue == TRA)
                        this.m_cacheNode = xmlNode;
                    else
                        this.m_serverNode = xmlNode;
                }
                else if (sNodeValue == LKPRI || sNodeValue == LKSEC)
                {
                    this.m_failoverRole[this.m_iFrIndex] = sNodeValue;
                    this.m_failOneNode = xmlNode;
                }
                else if (sNodeValue == LKDRPRI || sNodeValue == LKDRSEC)
                {
                    this.m_failoverRole[this.m_iFrIndex] = sNodeValue;
                    this.m_failTwoNode = xmlNode;
                }
                else
                {
                    // Any role outside TRA, TDA and the four LK roles rejects the whole file.
                    return false;
                }
            }

            //
            //	Without iterating through this anymore, just to
            //	add a safety check in that the role key shouldn't equal
            //	the capability key.
            //
            if (tagName == CAP)
            {
                // The checks are substring tests, and SYM and FO are contained in SYMFO, DAFO and
                // RAFO. In effect any cap containing FO, SYM or TEA is accepted; for example
                // "XYZFO" passes.
                if (sNodeValue.Contains(SYMFO)  || sNodeValue.Contains(DAFO) ||sNodeValue.Contains(RAFO) ||
                    sNodeValue.Contains(SYM) ||  sNodeValue.Contains(TEA)|| sNodeValue.Contains(FO))
                {
                    // Only recognised capabilities are recorded. An empty cap passes validation
                    // but leaves the column empty, which also holds the column index at 0 in
                    // VerifyLicenseFile.
                    this.m_szRoleCap[0, this.m_iTrcIndex] = sNodeValue;

                }
                else if (sNodeValue != string.Empty && sNodeValue != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether [has valid license keys].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [has valid license keys]; otherwise, <c>false</c>.
        /// </returns>
        private bool HasValidLicenseKeys()
        {
            bool bIsValid = false;
            XmlNode XnLicense = null;
            int idx = 0;
            int iNumC = 0;

            // A column holding neither role reuses the node picked for the previous column, so a
            // lone TRA license is verified twice. An empty role in column 0 leaves XnLicense null
            // and fails the check.
            for (idx = 0; idx < LICENSE_NODE_LIMIT / 2; ++idx)
            {
                // at this point m_iTrcIndex is an index into the ith license.

                if (m_szRoleCap[1, idx] == TRA)
                    XnLicense = m_cacheNode;
                else if (m_szRoleCap[1, idx] == TDA)
                    XnLicense = m_serverNode;

                if (XnLicense == null)
                    return false;

                string sKey = GetAttrValue(XnLicense, KEY);
                string sCap = GetAttrValue(XnLicense, CAP);
                string sRole = GetAttrValue(XnLicense, ROLE);
                string sExpDate = GetAttrValue(XnLicense, EXPIRY);
                string sNumConn = GetAttrValue(XnLicense, NUMCON);

                // With an empty numcon, the count from the previous column carries over; it starts
                // at 0.
                if (sNumConn != string.Empty)
                    iNumC = Convert.ToInt32(sNumConn);

                // Any negative result fails the whole set, including the fixed value returned for
                // unsupported OS versions.
                if ((VerifyBoxKeyWithoutMAC(sKey, sCap, sRole, sExpDate, iNumC)) < 0)
                {
                    bIsValid = false;
                    break;
                }

                bIsValid = true;
            }

            return bIsValid;
        }

        /// <summary>
        /// Determines whether [is valid role cap].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is valid role cap]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsValidRoleCap()
        {
            //
            //	Initialize the member variable to a default value
            //	
            m_bFOFlag = false;

            //
            //	Check to see if it's a valid failover config.
            //	If the config includes 2 failover keys of
            //	Primary/Drprimary or Secondary/Drsecondary,
            //	return chFLicPri || chFLicSec
            //

            int m_index = 0;

            // The primary-type role must be in slot 0 and its DR partner in slot 1, which follows
            // file order. LKPRI then LKDR-PRI sets the flag; LKDR-PRI then LKPRI does not. Mixed
            // pairs such as LKPRI with LKDR-SEC never set it.
            if ((m_failoverRole[m_index] == LKPRI && m_failoverRole[m_index + 1] == LKDRPRI) ||
                (m_failoverRole[m_index] == LKSEC && m_failoverRole[m_index + 1] == LKDRSEC))
            {
                this.m_bFOFlag = true;
            }

            //
            //	Check for the existance of BOTH SERVERROLES
            //	We can be sure of one or the other having been set in the license file since
            //	the license may only have one role key.  Unfortunately, we need a list of all
            //	but let's say, to keep things interesting, we have to go by the way the Orions
            //	define the roles.  Blech.
            //	
            int iTda = 0, iTra = 0;
            m_index = 0;

            // Either column may hold either role; TRA and TDA present together give SYM.
            for (; m_index < LICENSE_NODE_LIMIT / 2; ++m_index)
            {
                if (m_szRoleCap[1, m_index] == TRA)
                    iTra = 1;

                if (m_szRoleCap[1, m_index] == TDA)
                    iTda = 1;
            }

            //
            //	Concatenate device role and capability
            //
            //	Initial thought:   Match each licensed block against
            //	another - compare capabilities and roles for a match
            //	and thus determining if the upgrade is valid or not.
            //
            //
            if ((1 == iTda) && (1 == iTra))
                m_sDeviceRoleCap = SYM;
            else if ((1 == iTra))   //   Client device
                m_sDeviceRoleCap = TRA;
            else if ((1 == iTda))   //	Server device
                m_sDeviceRoleCap = TDA;

            // The result has the form ROLE:CAP and uses only the column-0 capability. For example,
            // TRA and TDA with DAFO in column 0 gives "SYM:DAFO". With no TRA or TDA the prefix
            // stays "NotConfigured". SaveLicenseInfo stores this string as RoleCap, and
            // isLicenseUpgradeable splits it at the first colon.
            m_sDeviceRoleCap += ":";
            m_sDeviceRoleCap += m_szRoleCap[0, 0];

            //	update the gcap, since it is used multiple places ...
            m_sGcap = m_szRoleCap[0, 0];

            //	Return valid whether TRAFO|TRA||TDAFO|TDA
            return true;
        }

        /// <summary>
        /// Verifies the box key.
        /// </summary>
        /// <param name="sLicenseKey"> The license key.</param>
        /// <returns> Whether or not k ey was verified..</returns>
        private long VerifyBoxKeyWithoutMAC(string sLicenseKey, string sCapabilities, string sRole, string sExpDate, int iNumLicenses)
        {
            long lRetVal = 0;

            OperatingSystem osInfo = Environment.OSVersion;
            // Only OS major versions 5 and 6 reach key verification. Any other version returns
            // unchecked((int)0x80004005), which is -2147467259 and so counts as failure.
            int iMajorVer = osInfo.Version.Major;
            int iMinorVer = osInfo.Version.Minor;


            //	Note: platform always Windows20XX
            if (iMajorVer == 5 || iMajorVer == 6)
            {
                lRetVal = DoVerifyBoxKeyWithoutMac(sLicenseKey, sCapabilities, sRole, sExpDate, iNumLicenses);
            }
            else
            {
                return unchecked((int)0x80004005);
            }

            return lRetVal;
        }

        /// <summary>
        /// Do verify box key without MAC.
        /// </summary>
        /// <param name="sLicenseKey"> The license key.</param>
        /// <param name="sCapabilities"> The capabilities.</param>
        /// <param name="sRole"> The role.</param>
        /// <param name="sExpDate"> The exp date.</param>
        /// <param name="iNumLicenses"> The num licenses.</param>
        /// <returns> license verification result.</returns>
        private long DoVerifyBoxKeyWithoutMac(
          string sLicenseKey,
          string sCapabilities,
          string sRole,
          string sExpDate,
          int iNumLicenses)
        {
            long lRetVal = -1;

            try
            {
                PrimeHelper ts = new PrimeHelper();
                Network_Adapter_Settings[] hnas = null;
                ts.GetEnabledNetworkInterfaceInformation(ref hnas);

                StringBuilder sb = new StringBuilder();
                // Each enabled adapter's MAC is tried on its own, and the first one for which the
                // key verifies wins. With no adapters the result stays -1.
                foreach (Network_Adapter_Settings hna in hnas)
                {
                    sb.Append(hna.MACAddress);
                    lRetVal = VerifyBoxKey2(sLicenseKey,
                                        sb.ToString(),
                                        sCapabilities,
                                        sRole,
                                        sExpDate,
                                        iNumLicenses);

                    if (lRetVal == 0)
                        break;

                    // Cleared so the next call sees only the next adapter's MAC, not a
                    // concatenation of all of them.
                    sb.Remove(0, sb.Length);
                }
            }
            catch
            {
                ;
            }

            return lRetVal;
        }

        /// <summary>
        /// Verifies the box key2.
        /// </summary>
        /// <param name="sLicenseKey"> The license key.</param>
        /// <param name="sMACAddress"> The MAC address.</param>
        /// <returns> whether or not license key */MAC address are valid.</returns>
        private long VerifyBoxKey2(string sLicenseKey, string sMacAddress, string sCapabilities, string sRole, string sExpDate, int iNumConnections)
        {
            long lRetCode = 0;

            try
            {
                // Any empty argument or a negative connection count is rejected before the key
                // library is called.
                if ((string.Empty == sLicenseKey) || (sLicenseKey == null))
                    return -1;

                if ((string.Empty == sMacAddress) || (sMacAddress == null))
                    return -1;

                if ((string.Empty == sExpDate) || (sExpDate == null))
                    return -1;

                if ((string.Empty == sCapabilities) || (sCapabilities == null))
                    return -1;

                if ((string.Empty == sRole) || (sRole == null))
                    return -1;

                if (iNumConnections < 0)
                    return -1;

                //
                //  Okay, we're "valid enough..let's check it out
                //
                PrimeLibKeys.licensekey hLicKey = new PrimeLibKeys.licensekey();
                PrimeLibKeys hPrimeLibKeys = new PrimeLibKeys();

                hLicKey.cap = sCapabilities;
                hLicKey.expdate = sExpDate;
                hLicKey.key = sLicenseKey;
                hLicKey.role = sRole;
                hLicKey.numconn = iNumConnections;

                if (0 != hPrimeLibKeys.valid_cap(ref hLicKey))
                    return -1;

                if (0 != hPrimeLibKeys.valid_role(hLicKey.role))
                    return -1;

                // This checks the total number of installed licenses, not this key's numcon value.
                if (0 != hPrimeLibKeys.valid_num(m_LicenseCount))
                    return -1;

                if (0 != hPrimeLibKeys.valid_date(hLicKey.expdate))
                    return -1;

                lRetCode = hPrimeLibKeys.verify_license_key(hLicKey, sMacAddress);
            }
            catch
            {
                ;
            }

            return lRetCode;
        }

        /// <summary>
        /// Reconfigures the service.
        /// </summary>
        /// <param name="sServiceName"> Name of the service.</param>
        /// <param name="stStartType"> Start type of the service.</param>
        /// <returns></returns>
        public long ReconfigureService(string sServiceName, ServiceStartType stStartType)
        {
            long lRetVal = 0;

            try
            {
                if (!ServiceConfig.PrimeConfigureService(
                                            sServiceName,
                                            null,
                                            null,
                                            null,
                                            null,
                                            null,
                                            ServiceType.SERVICETYPE_NO_CHANGE,
                                            stStartType,
                                            null,
                                            null,
                                            false
                                            ))
                {
                    lRetVal = -1;
                }
            }
            catch
            {
                ;
            }

            return lRetVal;
        }

        /// <summary>
        /// Automates the start briririo services.
        /// </summary>
        private long AutomateStartBriririoServices()
        {
            long retCode = 0;
            // Skipped on cluster-enabled systems. GetClusterInfo must run first to set
            // m_clusterEnabled, as VerifySaveLicenses does.
            if (m_clusterEnabled == 0)
            {
                // set TService.exe service to Automatic Start
                if (ReconfigureService("TFASTDRV", ServiceStartType.SERVICE_AUTO_START) != 0)
                {
                    throw new Exception("Unable to reconfigure TAFSPE Service");
                }

                if (ReconfigureService("TService", ServiceStartType.SERVICE_AUTO_START) != 0)
                {
                    throw new Exception("Unable to reconfigure Briririo User Module Service");
                }

                // Both services are set to automatic first, then TFASTDRV is started before
                // TService is restarted.
                if (!ServiceControl.SendServiceAction("TFASTDRV", SERVICE_COMMANDS.START))
                {
                    throw new Exception("Unable to Start TAFSPE  Service");
                }

                if (!ServiceControl.SendServiceAction("TService", SERVICE_COMMANDS.RESTART))
                {
                    throw new Exception("Unable to Start Briririo User Module Service");
                }

                // LanManServer is restarted last, after SaveBriririoLicenses has written or
                // removed its Users parameter.
                if (!ServiceControl.SendServiceAction("LanManServer", SERVICE_COMMANDS.RESTART))
                {
                    throw new Exception("Unable to Start Briririo User Module Service");
                }
            }

            // Failures throw rather than return, so the result is always 0.
            return retCode;
        }

        private void AutomateStartLKServices()
        {
        }


        /// <summary>
        /// Verifies the save licenses.
        /// </summary>
        private long VerifySaveLicenses(ref string sErrorMsg)
        {
            long dwRetval = 0;
            sErrorMsg = "";
            //
            //	This function performs the chain of events.
            //	It starts off by running through the license key,
            //	and verifying it with the current system configuration.
            //	After that, it goes on to save the license keys and then
            //	call the functions necessary to restring the device
            //	capabilities.
            //

            //	Run through all of the keys, if they are all valid,
            //	save the keys.
            if (dwRetval == 0)
            {
                // m_bFOFlag comes from IsValidRoleCap in the last verification. When it is set,
                // this branch calls SetupFailoverConfig instead of SaveLicenseInfo and the service
                // steps.
                if (m_bFOFlag)
                {
                    SetupFailoverConfig();
                }
                else
                {
                    SaveLicenseInfo();
                    GetClusterInfo();
                    // Automate the services start.
                    long retCode = AutomateStartBriririoServices();

                    if (retCode == 0 || retCode == 0x424)
                    {
                        dwRetval = 0;
                    }
                    else
                    {
                        dwRetval = 0x80004005;
                        sErrorMsg = "There was a problem starting one or more services.\n";
                    }
                }
            }

            // sErrorMsg also carries the success text back to the caller.
            if (sErrorMsg == "")
            {
                string sRole = "";
                StringBuilder sb = new StringBuilder();

                sb.Append("License keys have been successfully configured with ");
                sb.Append(sRole);
                sb.Append(" role/capability.");
                m_log.WriteEntry(sb.ToString());

                sErrorMsg = sb.ToString();
            }

            return dwRetval;
        }

        /// <summary>
        /// Setup failover path.
        /// </summary>
        private void SetupFailoverConfig()
        {
        }


        /// <summary>
        /// Saves the license information.
        /// </summary>
        private void SaveLicenseInfo()
        {
            //
            //  Remove any unused keys, even if they exist.
            //  If this is a dual license upgrade, then
            //  we'll end back up re-creating them
            //
            try
            {
                // The previous Client and Server values and RoleCap are cleared first, so a role
                // missing from the new set leaves nothing behind. The first delete that throws
                // skips the rest, and saving goes ahead anyway.
                RegistryBackend.DeleteKey("Briririo\\Tum\\Server\\LicenseKey");
                RegistryBackend.DeleteKey("Briririo\\Tum\\Client\\LicenseKey");

                RegistryBackend.DeleteValue("Software\\Briririo\\LicenseKey\\Server", CAP);
                RegistryBackend.DeleteValue("Software\\Briririo\\LicenseKey\\Server", ROLE);
                RegistryBackend.DeleteValue("Software\\Briririo\\LicenseKey\\Server", KEY);
                RegistryBackend.DeleteValue("Software\\Briririo\\LicenseKey\\Server", VERSION);
                RegistryBackend.DeleteValue("Software\\Briririo\\LicenseKey\\Server", EXPIRY);

                RegistryBackend.DeleteValue("Software\\Briririo\\LicenseKey\\Client", CAP);
                RegistryBackend.DeleteValue("Software\\Briririo\\LicenseKey\\Client", ROLE);
                RegistryBackend.DeleteValue("Software\\Briririo\\LicenseKey\\Client", KEY);
                RegistryBackend.DeleteValue("Software\\Briririo\\LicenseKey\\Client", VERSION);
                RegistryBackend.DeleteValue("Software\\Briririo\\LicenseKey\\Client", EXPIRY);

                RegistryBackend.DeleteValue("software\\Briririo", "RoleCap");

            }
            catch
            {
                ;
            }

            SaveBriririoLicenses();

            if (m_bFOFlag)
                SaveFailoverLicenses();

            // Written last. isLicenseUpgradeable compares the next upload against this value.
            RegistryBackend.SetValue("software\\Briririo", "RoleCap", m_sDeviceRoleCap);
        }

        private void EnableTabs()
        {
        }

        /// <summary>
        /// Saves the failover licenses.
        /// </summary>
        private void SaveFailoverLicenses()
        {
            XmlNode xn = null;
            string sKey = "";
            string sRole = "";
            string sRegVal = "";

            int i = 0;

            for (i = 0; i < LICENSE_NODE_LIMIT / 2; ++i)
            {
                // A slot holding neither failover role reuses the previous slot's node. An LKPRI
                // or LKSEC role also sets InitialConf to Primary or Secondary.
                if (m_failoverRole[i] == LKPRI || m_failoverRole[i] == LKSEC)
                {
                    xn = m_failOneNode;
                }
                else if (m_failoverRole[i] == LKDRPRI || m_failoverRole[i] == LKDRSEC)
                {
                    xn = m_failTwoNode;
                }

                sKey = GetAttrValue(xn, KEY);
                sRole = GetAttrValue(xn, ROLE);

                if (sRole == LKPRI || sRole == LKSEC)
                {
                    //	this is "LKPRI" *or* "LKSEC" - Primary Licesne/Primary DR Licese
                    sRegVal = "LkLic";
                }
                else if (sRole == LKDRPRI || sRole == LKDRSEC)
                {
                    //	this is "LKDR-PRI" or "LKDR-SEC" - Secondary Licence/Secondary DR License
                    sRegVal = "LkdrLic";
                }

                if (sRole == LKPRI)
                {
                    RegistryBackend.SetValue("Software\\Briririo\\Failover", "InitialConf", FAILOVER_PRI);
                }
                else if (sRole == LKSEC)
                {
                    RegistryBackend.SetValue("Software\\Briririo\\Failover", "InitialConf", FAILOVER_SEC);
                }

                RegistryBackend.SetValue("Software\\Briririo\\Failover", sRegVal, sKey);
            }
        }

        /// <summary>
        /// Saves the briririo licenses.
        /// </summary>
        private void SaveBriririoLicenses()
        {
            XmlNode xn = null;
            IntPtr hkBriririoConfig = IntPtr.Zero;

            string sVersion = "";
            string sV = "";
            string sKey = "";
            string sBhKey = "";
            string sRole = "";
            string sCap = "";
            string sExpDate = "";
            string sNumC = "";

            int iNumC = 0;
            int iDActivationThreshold = 0;
            int i = 0;

            for (i = 0; i < LICENSE_NODE_LIMIT / 2; ++i)
            {
                // TRA licenses go to the Client key and TDA licenses to Server. A column holding
                // neither reuses the previous column's node and key, so a lone TRA license writes
                // Client twice.
                if (m_szRoleCap[1, i] == TRA)
                {
                    xn = m_cacheNode;
                    sBhKey = "Software\\Briririo\\LicenseKey\\Client";
                }
                else if (m_szRoleCap[1, i] == TDA)
                {
                    xn = m_serverNode;
                    sBhKey = "Software\\Briririo\\LicenseKey\\Server";
                }

                // Throws when column 0 holds neither TRA nor TDA.
                if (xn == null)
                {
                    throw new Exception(String.Format("{0}. BriririoConfiguration.SaveBriririoLicenses.  Null node, no TDA/TRA?",
                        DateTime.Now));
                }

                sVersion = GetAttrValue(xn, VERSION);

                if (sVersion != null && sVersion != "")
                {
                    int iPos = sVersion.IndexOf("v");
                    // The digits after the leading v become an integer. For "v4", iPos is 0 and
                    // the substring from 1 with length 1 is "4", which is stored as 4.
                    sV = sVersion.Substring(iPos + 1, sVersion.Length - 1);

                    if (sVersion.Length > 0)
                        iDActivationThreshold = Convert.ToInt32(sV);
                }

                sKey = GetAttrValue(xn, KEY);
                sRole = GetAttrValue(xn, ROLE);
                sCap = GetAttrValue(xn, CAP);
                sExpDate = GetAttrValue(xn, EXPIRY);
                sNumC = GetAttrValue(xn, NUMCON);

                // An empty numcon keeps the previous column's count, starting from 0.
                if (sNumC.Length > 0)
                    iNumC = Convert.ToInt32(sNumC);

                RegistryBackend.SetValue(sBhKey, VERSION, iDActivationThreshold);
                RegistryBackend.SetValue(sBhKey, KEY, sKey);
                RegistryBackend.SetValue(sBhKey, ROLE, sRole);
                RegistryBackend.SetValue(sBhKey, CAP, sCap);
                RegistryBackend.SetValue(sBhKey, EXPIRY, sExpDate);
                RegistryBackend.SetValue(sBhKey, NUMCON, iNumC);

                // Contains "RA" matches TRA but not TDA. Those roles set the LanmanServer Users
                // value to numcon, and zero removes the value.
                if (sRole.Contains(SYM) || sRole.Contains("RA"))
                {
                    // update general max users.
                    if (iNumC != 0)
                    {
                        RegistryBackend.SetValue("SYSTEM\\CurrentControlSet\\Services\\LanmanServer\\Parameters", "Users", iNumC);
                    }
                    else
                    {
                        RegistryBackend.DeleteValue("SYSTEM\\CurrentControlSet\\Services\\LanmanServer\\Parameters", "Users");
                    }
                }
            }
        }

        /// <summary>
        /// Return cluster enable/disable information.
        /// </summary>
        /// <returns> success.</returns>
        public int GetClusterInfo()
        {
            int iValue = 0;

            try
            {
                // The value must be stored as an integer. A missing value or another type throws,
                // and the method returns 0 with m_clusterEnabled unchanged.
                m_clusterEnabled = (int)RegistryBackend.GetValue("SOFTWARE\\Briririo", "ClusterEnabled");
                iValue = m_clusterEnabled;
            }
            catch
            {
                //
                //	Default to false in the case of
                //	exception.
                //
                ;
            }

            return iValue;
        }

        private static string GetIpv4Address(string hostName)
        {
            string ipv4Addresss = "localhost";

            try
            {
                // The last IPv4 address in the list wins. With none the result is "localhost", and
                // a lookup failure gives "N.A".
                foreach (IPAddress ip_address in Dns.GetHostEntry(hostName).AddressList)
                {
                    if (ip_address.AddressFamily.ToString() == "InterNetwork")
                    {
                        ipv4Addresss = ip_address.ToString();
                    }
                }
            }
            catch (Exception)
            {
                ipv4Addresss = "N.A";
            }

            return ipv4Addresss;
        }


        public bool RunSync()
        {
            //use https by default.

            object lmsAddress = RegistryBackend.GetValue("Software\\Briririo\\LicenseClient", "LicenseServer");
            object customerID = RegistryBackend.GetValue("Software\\Briririo\\LicenseClient", "CustomerID");
            object siteGuid = RegistryBackend.GetValue("Software\\Briririo\\LicenseKey", "siteGUID");

            string RestCallUrl = String.Format("https://{0}:443/lms/", lmsAddress);//use https by default.              

            LicenseRunSyncParams config = new LicenseRunSyncParams { CustomerID = customerID.ToString(), SiteGUID = siteGuid.ToString() };

            try
            {
                // Blocks on the async post; PostSyncRequest turns its own failures into false.
                if (PostSyncRequest(RestCallUrl, config).Result)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }


        }

        private async Task<bool> PostSyncRequest(string url, LicenseRunSyncParams config)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    var webRequest = await httpClient.PostAsync(url + "api/v1/license/runsync", new StringContent(new JavaScriptSerializer().Serialize(config), Encoding.UTF8, "application/json"));
                    // A non-success status throws here and is reported as false.
                    webRequest.EnsureSuccessStatusCode();
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
