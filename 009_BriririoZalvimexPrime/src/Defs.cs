/*
 * Collects the registry key paths, value names, defaults, Win32 access masks and registration
 * error texts that the rest of the program shares. The class has no methods, and its only
 * non-constant member is the static ErrorBucket dictionary. Key paths come in two forms. Relative
 * ones such as "Briririo\Tum\Client" resolve under whatever parent key the caller opens; absolute
 * ones start with Software or SYSTEM and are opened straight under a hive such as HKLM. Several
 * constants hold the same text, so editing one leaves its twins unchanged. Names that differ only
 * in case reach the same registry key or value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briririo.Zalvimex.Prime
{
    public sealed class Defs
    {
        /// <summary>
        /// The hex literal 0x80004005 is above int.MaxValue, so it is stored as the long
        /// 2147500037. An int HRESULT with the same bits holds -2147467259 and compares unequal to
        /// this constant unless it is first converted to uint.
        /// </summary>
        public const long E_FAIL = 0x80004005;

        public const int NUM_DEFAULT_EXPAN_RULES = 64;

        public const string CACHE_SIZE = "CacheSize";

        public const int NUM_DEFAULT_SERVICE_GROUPS = 6;

        //Overwrite value WAFSManagementServer with a IP ADDRESS
        public const string REGVAL_WAFS_MGT_SERVER = "WAFSManagementServer";

        /// <summary>
        /// This path has no Software prefix, so it names a subkey relative to whatever parent key
        /// it is opened under. The same holds for the other "Briririo\\..." paths below.
        /// </summary>
        public const string REGKEY_FEATURES = "Briririo\\Features";

        //Email parameters reg key and val
        public const string REGSTR_VAL_SMTP_PORT = "SMTPPort";
        public const string REGSTR_VAL_SMTP_AUTHENTICATION = "SMTPAuthentication";
        /// <summary>
        /// "UserName" and "Password" are the same strings as REGSTR_VAL_USERNAME and
        /// REGSTR_VAL_PASSWORD further down. Registry value names ignore case, so they also match
        /// the lowercase "username" and "password" of the SSL server values when read under the
        /// same key.
        /// </summary>
        public const string REGSTR_VAL_EMAIL_USER_NAME = "UserName";
        public const string REGSTR_VAL_EMAIL_USER_PASSWORD = "Password";

        //For logs
        public const string REGKEY_SA_LOGS = "Briririo\\ApplianceLogs";

        public const string REGVAL_POLICY_CENTER_CACHENAME = "CacheName";
        public const string REGVAL_POLICY_CENTER_PATH = "path";
        public const string REGVAL_POLICY_CENTER_TYPE = "PolicyType";
        public const string REGVAL_POLICY_CENTER_RECURSIVE = "recursive";
        public const string REGVAL_POLICY_CENTER_PATTERN = "pattern";

        //For C-Policy Center
        public const string REGKEY_POLICY_CENTER = "Briririo\\PolicyCenter\\";

        public const string REGKEY_TCP_SERVER_COMPRESSION_KEY = "Briririo\\TcpAccel\\Server";
        public const string REGKEY_TCP_CLIENT_COMPRESSION_KEY = "Briririo\\TcpAccel\\Client";

        //For Transparent Redirect Agent (Auto Configuration)
        public const string REGKEY_TPA = "Briririo\\TransparentRedirection";

        public const string REGVAL_TNS_ROUTERIP = "RouterIP";

        public const string REGVAL_TNS_USESCOMPRESSION = "UseCompression";
        public const string REGVAL_TNS_MACADDRESS = "Adapter";
        public const string REGVAL_TNS_GROUPID = "GroupID";

        /// <summary>
        /// REGKEY_SA_BANDWIDTH_SCHEDULE below is this path plus "\Schedule", so the schedule is a
        /// subkey of this key, and deleting this key's tree also removes the schedule.
        /// </summary>
        public const string REGKEY_SA_BANDWIDTH = "Briririo\\Tum\\Bandwidth";
        public const string REGVAL_BANDWIDTH_PEAK_STARTTIME = "StartTime";
        public const string REGVAL_BANDWIDTH_PEAK_ENDTIME = "EndTime";
        public const string REGVAL_BANDWIDTH_PEAK_BANDWIDTH = "PeakBandwidth";
        public const string REGVAL_BANDWIDTH_OFFPEAK_BANDWIDTH = "OffPeakBandwidth";
        public const string REGVAL_BANDWIDTH_WEEKEND = "Weekend";

        //For Bandwidth Schedule - "Create Schedule"
        public const string REGKEY_SA_BANDWIDTH_SCHEDULE = "Briririo\\Tum\\Bandwidth\\Schedule";

        /// <summary>
        /// Differs from REGKEY_SA_TUM_SERVER only in the case of "server", so both constants open
        /// the same key. The ECP1filesExtns value therefore sits beside the other Tum\Server
        /// values.
        /// </summary>
        public const string REGKEY_SA_CONSISTENCY_POLICY = "Briririo\\Tum\\server";
        public const string REGVAL_CONSISTENCY_POLICY = "ECP1filesExtns";

        public const string REGKEY_VAL_CACHE_PURGE_PERCENT_FREE = "CachePurgePctFree";
        public const string REG_EXPORT_SHARE = "ExportShare";

        /// <summary>
        /// Same text as REGKEY_SA_CUSTOMERID, and the same value name, ignoring case, as
        /// REGSTR_VAL_STORAGE_ACCOUNT_NAME ("CustomerID").
        /// </summary>
        public const string REGSTR_VAL_CACHE_CUSTOMERID = "Customerid";

        public const string REGKEY_SA_CACHESETTINGS = "Briririo\\CacheSettings";
        public const string REGSTR_VAL_CACHE_SSL = "SSL";
        /// <summary>
        /// Identical to REGKEY_SA_CLIENT_SYSID and SYSID_PATH, so the three names open one key.
        /// </summary>
        public const string REGKEY_SA_CACHE_SYSID = "Briririo\\Tum\\Client\\Sysid";

        public const string REGSTR_VAL_SERVER_IPADDRESS = "IPAddr"; //Not to change this string as this is being used in TFS3.5

        public const string REGSTR_VAL_MASTER_IPADDRESS = "MasterIP";

        public const string REGSTR_VAL_METADATA_ONLY = "MetaDataOnly";

        public const string REGSTR_VAL_CLIENTS_CONNECTED = "ClientsConnected";

        public const string REGSTR_VAL_SERVER_USESSL = "usessl";

        /// <summary>
        /// These three lowercase names are distinct only in spelling. Under one key, "username" and
        /// "password" would be the same values as "UserName" and "Password".
        /// </summary>
        public const string REGSTR_VAL_SERVER_SSL_USERNAME = "username";

        public const string REGSTR_VAL_SERVER_SSL_PASSWORD = "password";

        public const string REGSTR_VAL_SERVER_DR_IPADDRESS = "dripaddr";

        public const string REGKEY_SA_SERVERDB = "Briririo\\Tum\\Client\\Serverdb";
        /// <summary>
        /// Registry key names ignore case, so this and WEBCONF_REGPATH_Briririo open the same key.
        /// </summary>
        public const string REGKEY_BRIRIRIO_ROOT = @"Software\Briririo";

        public const string DEFAULT_SERVER_NAME = "I-Shared Server";
        public const string DEFAULT_CACHE_NAME = "I-Shared Remote";

        public const string REGSTR_VAL_SVCUSER = "ServiceUser";

        public const string REGKEY_TFS_ROOT = "Briririo\\TFS";
        /// <summary>
        /// Child of REGKEY_TFS_ROOT, formed by adding "\portal".
        /// </summary>
        public const string REGKEY_SA_PORTAL = "Briririo\\TFS\\portal";

        public const string REGSTR_VAL_PORTAL_IPADDRESS = "ServerAddress";  //Not to change this Value as this is used in FS3.5

        public const string REGSTR_VAL_PORTAL_NAME = "ServerName";

        public const string REGSTR_VAL_PORTAL_ADMIN_USER = "AdminUser";

        public const string REGSTR_VAL_PORTAL_ADMIN_PWD = "AdminPassword";

        public const string REGSTR_VAL_PORTAL_PORT = "PortNumber";

        public const string REGSTR_VAL_PORTAL_DATA_PORT = "DataPortNumber";

        public const string REGSTR_VAL_PORTAL_AUTH = "Authentication";

        public const string REGSTR_VAL_PORTAL_URI = "UriPrefix";

        /// <summary>
        /// The stored URI ends in "?", so query text is appended straight after it. For example,
        /// adding "a=1" gives "...framework.py?a=1".
        /// </summary>
        public const string REGSTR_VAL_PORTAL_URI_VAL = "http://www.portal-host.example/Briririo/framework.py?";

        public const string REGSTR_VAL_ROOT_PATH = "Path";

        public const string REGSTR_VAL_ROOT_CAN_TRAVERSE = "CanTraverseRoots";

        public const string REGSTR_VAL_ROOT_ROOT_IDS = "RootIds";

        public const string REGSTR_VAL_PORTAL_COUNT = "NumberOfPortals";

        public const string REGSTR_VAL_PORTAL_ROOT_COUNT = "NumberOfRoots";

        //Failover or AutoDFS enabled/disabled
        public const string REGKEY_VAL_AUTO_DFS = "AutoDFS";

        public const string REGKEY_SA_Briririo = "Briririo";

        public const string REGKEY_SA_SHARECONTROL = "sharecontrol";

        public const string REGSTR_VAL_SERVER_SSLPORT = "SSLPort";

        public const string REGSTR_VAL_SERVER_PORT = "Port";

        public const string REGSTR_VAL_ISCLIENT = "Isclient";

        public const string REGSTR_VAL_ISSERVER = "Isserver";

        public const string REGSTR_VAL_SYSID = "Sysid";

        public const string REGSTR_VAL_ISMASTER = "IsMaster";

        /// <summary>
        /// The Server and Client Sysid keys below are children of REGKEY_SA_TUM_SERVER and
        /// REGKEY_SA_TUM_CLIENT. A caller opening the Tum key directly must add the "\Sysid"
        /// segment itself.
        /// </summary>
        public const string REGKEY_SA_SERVER_SYSID = "Briririo\\Tum\\Server\\Sysid";

        public const string REGKEY_SA_CLIENT_SYSID = "Briririo\\Tum\\Client\\Sysid";

        public const string REGKEY_SA_SITEKEY = "Briririo\\Tum\\Client\\SiteKey";

        public const string REGKEY_SA_TUM_SERVER = "Briririo\\Tum\\Server";

        public const string REGKEY_SA_TUM_CLIENT = "Briririo\\Tum\\Client";

        /// <summary>
        /// Unlike the "Briririo\..." constants, these three start with "Software\", so they name
        /// full paths beneath a hive. They lie under REGKEY_BRIRIRIO_ROOT.
        /// </summary>
        public const string REGKEY_SA_LICENSE_SERVER = @"Software\Briririo\LicenseServer";

        public const string REGKEY_SA_LICENSE_CLIENT = @"Software\Briririo\LicenseClient";

        public const string REGKEY_CI_CONFIG = @"Software\Briririo\CIConfig";

        public const string REGSTR_VAL_CI_BASE_URL = "CIBaseUrl";

        public const string REGSTR_VAL_CI_API_KEY = "CIApiKey";

        public const string REGKEY_SA_CUSTOMERID = "Customerid";

        //For Excluded List
        public const string REGSTR_VAL_GLOBAL_EXLIST = "GlobalExclusionList";

        public const string REGSTR_VAL_EXLIST = "ExclusionList";

        public const string REGSTR_VAL_INCLIST = "InclusionList";

        public const string REGSTR_VAL_LOCALPATH = "LocalPath";

        public const string REGSTR_VAL_USERNAME = "UserName";

        public const string REGSTR_VAL_PASSWORD = "Password";

        public const string REGSTR_VAL_DATACENTER_MODE = "DataCenterMode";

        public const string REGSTR_VAL_LICENSESERVER = "LicenseServer";

        public const string REGSTR_VAL_AUTOCONFIG = "AutoConfig";

        /// <summary>
        /// The value name here is "CustomerID". Because value names ignore case, it addresses the
        /// same value as REGSTR_VAL_CACHE_CUSTOMERID ("Customerid") whenever both are used on one
        /// key.
        /// </summary>
        public const string REGSTR_VAL_STORAGE_ACCOUNT_NAME = "CustomerID";

        public const string REGSTR_VAL_STORAGE_ACCOUNT_PASSWORD = "StorageAccountPassword";

        public const string REGSTR_VAL_RESOURCE_GROUP = "ResourceGroup";

        public const string REGSTR_VAL_VMNAME = "VMName";

        public const string REGSTR_VAL_INTENDEDROLE = "IntendedRole";

        public const string FO_RETIREMODE_FLAG = "RetireModeFlag";

        public const int MAX_FAST_SETUP_EXE_FILE_NAME_LENGTH = 100;

        public const int MAX_KEY_LENGTH = 255;

        // the config GUI resides in the directories that this variable specifies
        public const string WEBCONF_BIN_DIRECTORY = "\\bin";

        // The debugLogDir has multiple directories in different Appliances.
        // For log collections, all the directories are to be traversed.
        public const string WEBCONF_LOG_PARENT_DIR = "\\DebugLogs";

        private const string WEBCONF_LOG_FILE = "\\webconf.log";

        /// <summary>
        /// Both strings begin and end with a backslash, so they sit between two path parts with no
        /// separator added. For example, "D:\Logs" + SERVER_LOGS + "x.log" gives
        /// "D:\Logs\Server\x.log".
        /// </summary>
        public const string SERVER_LOGS = "\\Server\\";

        public const string CLIENT_LOGS = "\\Client\\";

        public const string APPLIANCE_LOGS = "\\Briririo$\\Logs\\Appliances\\";

        public const string SYSID_PATH = "Briririo\\Tum\\Client\\Sysid";

        private const string LICENSE_FILE_NAME = "\\license.xml";

        /// <summary>
        /// DirectoryHelper opens this under Registry.LocalMachine, giving HKLM\software\Briririo.
        /// FO_REGPATH_Briririo holds the same text.
        /// </summary>
        public const string WEBCONF_REGPATH_Briririo = "software\\Briririo";

        /// <summary>
        /// Same text as FO_REGPATH_TUM.
        /// </summary>
        public const string WEBCONF_REGPATH_TUM = @"Briririo\Tum";

        /// <summary>
        /// DirectoryHelper reads these three value names from the key at WEBCONF_REGPATH_Briririo.
        /// FO_REGPATH_LOGDIR holds the same "DebugLogDir" text.
        /// </summary>
        public const string WEBCONF_REGPATH_LOGDIR = "DebugLogDir";

        public const string WEBCONF_REGPATH_INSTALLDIR = "InstallationDir";

        public const string WEBCONF_REGPATH_CONFIGDIR = "ConfigDir";

        public const string REGPATH_SWONLY = "SwOnly";

        public const string REGPATH_VALID_SERVICES = "ValidServices";

        /// <summary>
        /// Error mesaages for license registration.
        ///
        /// Key: 'Error' returned from RegisterAppliance
        /// Value: Error message to user
        /// </summary>
        public static Dictionary<string, string> ErrorBucket = new Dictionary<string, string>
            {
                { "ERROR_INVALID_CUSTOMER_ID", "[Registration Error] Customer ID not found in the license database."},
                { "ERROR_LICENSE_EXPIRED", "[Registration Error] License for the Customer ID has expired."},
                { "ERROR_LICENSE_NOT_ALLOCATED", "[Registration Error] Insufficient licenses allocated for the Customer."},
                { "ERROR_SITE_ROLE_INCONSISTENT", "[Registration Error] The site was already registered with a different server role."},
                { "ERROR_LICENSE_COUNT_EXCEEDED", "[Registration Error] The number of registrations has exceeded the allocated license count."},
                { "EXCEPTION_VALIDATE_LICENSE", "[Registration Error] An unknown error occurred during registration. Please check License Manager logs for details."},
                { "ERROR_LICENSESERVER_NOTFOUND", "Unable to find License Server. Please validate the IP address/DNS Name and try again." },
                { "EXCEPTION_STORAGE_EXCEPTION", "[Registration Error] Error on License Server when accessing license information from database. Check License Manager logs for more details." },
                { "ERROR_LMS_NOT_REGISTERED", "[Registration Error] The LMS has not been registered. Please register the LMS before using it for license validation." },
                { "ERROR_CUSTOMERID_MISMATCH", "[Registration Error] The Customer ID used for LMS registration and License registration are different. Please verify the Customer ID and try again!" },
                { "ERROR_UNKNOWN_EXCEPTION", "Unknown Exception encountered during the registration process. Please check the License Manager logs for details."},
                { "ERROR_REGISTRATION_PENDING", "No registration details available. Click register to view the registration result for the role."},
                { "ERROR_SUCCESS", "Registration successful."},
                { "ERROR_CM_ACCOUNT_ALREADY_REGISTERED", "Invalid account registration request A Cloud Manager account already registered with the LMS."},
            };

        /// <summary>
        /// A relative path. DirectoryHelper.getCacheMountpoint reads KEY_CACHEMNTPOINT beneath it
        /// through RegistryBackend.GetStringValue.
        /// </summary>
        public const string KEY_CACHEFS = "Briririo\\Tafs";

        public const string KEY_MINIMUMREQ = "MinimumRequirement";

        /// <summary>
        /// Open, write and create each get a rate, a max and a flags value name. Fetch and flush
        /// get only a rate and a max.
        /// </summary>
        public const string QOS_OPEN_COUNT_RATE = "QOSOpenCountRateStar10";

        public const string QOS_OPEN_COUNT_MAX = "QOSOpenCountMaxStar10";

        public const string QOS_OPEN_COUNT_FLAGS = "QOSOpenCountFlags";

        public const string QOS_WRITE_BYTE_RATE_KB = "QOSWriteByteRateKB";

        public const string QOS_WRITE_BYTE_MAX_KB = "QOSWriteByteMaxKB";

        public const string QOS_WRITE_BYTE_FLAGS = "QOSWriteByteFlags";

        public const string QOS_CREATE_COUNT_RATE = "QOSCreateCountRateStar10";

        public const string QOS_CREATE_COUNT_MAX = "QOSCreateCountMaxStar10";

        public const string QOS_CREATE_COUNT_FLAGS = "QOSCreateCountFlags";

        public const string QOS_FETCH_BYTE_RATE_KB = "QOSFetchByteRateKB";

        public const string QOS_FETCH_BYTE_MAX_KB = "QOSFetchByteMaxKB";

        public const string QOS_FLUSH_BYTE_RATE_KB = "QOSFlushByteRateKB";

        public const string QOS_FLUSH_BYTE_MAX_KB = "QOSFlushByteMaxKB";

        public const string REGVAL_EagerAttributeMatchExpressions = "EagerAttributeMatchExpressions";

        public const string REGVAL_LOCAL_FSROOTPATH = "LocalFSRootPath";

        /// <summary>
        /// Unlike KEY_CACHEFS, this is an absolute path in a separate SOFTWARE subtree outside
        /// Briririo.
        /// </summary>
        public const string ALT_KEY_CACHEFS = "SOFTWARE\\WAFS\\CacheFS";

        public const string KEY_CACHEMNTPOINT = "CacheMountPoint";

        public const string REGSTR_VAL_ROLECAP = "RoleCap";

        public const string REGSTR_VAL_REMOTE_TEXT = "Remote_Text";

        public const string REGSTR_VAL_SERVER_TEXT = "Server_Text";

        /// <summary>
        /// REGKEY_SA_SITEGUID further down is the same path, so siteGUID is read from this key. The
        /// Client and Server license keys below are its children.
        /// </summary>
        public const string REGKEY_SA_LICENSEKEY = @"Software\Briririo\LicenseKey";

        public const string REGKEY_SA_CACHE_LICENSEKEY = @"Software\Briririo\LicenseKey\Client";

        public const string REGKEY_SA_SERVER_LICENSEKEY = @"Software\Briririo\LicenseKey\Server";

        /// <summary>
        /// An absolute path to the LanmanServer service parameters under SYSTEM, outside the
        /// product's own tree.
        /// </summary>
        public const string REGKEY_SA_LANMAN = "SYSTEM\\CurrentControlSet\\Services\\LanmanServer\\Parameters";

        public const string REGKEY_SA_NASDB = "Briririo\\Tum\\Server\\NasDB";

        // failover reg key
        // These are used for containing the URI and path information sent to the Registration SDK
        public const string REGSTR_VAL_FAILOVER_LKLIC = "LkLic";
        public const string REGSTR_VAL_FAILOVER_LKDRLIC = "LkdrLic";
        /// <summary>
        /// REGKEY_F0_BASE ("software\Briririo\failover") differs only in case and so opens this
        /// same key.
        /// </summary>
        public const string REGKEY_SA_FAILOVER_KEY = @"Software\Briririo\Failover";
        public const string REGSTR_VAL_FAILOVER_ROLE = @"InitialConf";
        /// <summary>
        /// The OLD_ license key paths are relative, under Tum\Server and Tum\Client. The current
        /// ones (REGKEY_SA_SERVER_LICENSEKEY and REGKEY_SA_CACHE_LICENSEKEY) are absolute and live
        /// under Software\Briririo\LicenseKey.
        /// </summary>
        public const string OLD_REGKEY_SA_SERVER_LICENSEKEY = @"Briririo\Tum\Server\LicenseKey";

        public const string OLD_REGKEY_SA_CACHE_LICENSEKEY = @"Briririo\Tum\Client\LicenseKey";

        public const string REGKEY_F0_BASE = @"software\Briririo\failover";
        /// <summary>
        /// A path outside the Briririo tree. DirectoryHelper.getLifeKeeperInstallDir reads
        /// LK_ROOTDIR from it under HKLM.
        /// </summary>
        public const string REGKEY_LK_BASE = @"software\SteelEye\LifeKeeper\general";
        public const string FO_REGPATH_Briririo = "software\\Briririo";
        public const string FO_REGPATH_TUM = @"Briririo\Tum";

        /// <summary>
        /// Same text as REGKEY_SA_TUM_CLIENT, so the cleaner hour and disk percentage values share
        /// that key.
        /// </summary>
        public const string CACHE_CLEANER_PATH = @"Briririo\Tum\Client";

        public const string CACHE_START_HOUR = "CleanerStartHour";

        public const string CACHE_STOP_HOUR = "CleanerStopHour";
        public const string CACHE_DSK_MAX_PERCENTAGE = "DiskMaxPercentage";
        public const string CACHE_DSK_HARD_MAX_PERCENTAGE = "DiskHardMaxPercentage";

        // enable debug logs in failover for Acq. should keep debug on to collect debug logs when ACQ is in trial mode
        public const string FO_REGPATH_LOGDIR = "DebugLogDir";

        private const string Briririo_REG_PATH = "\\config\\talonconfig.dat";
        private const string CONFIG_ENGINE_DB_PATH = "";

        public const string LK_ROOTDIR = "RootDir";

        /// <summary>
        /// The two flags are different single bits, so both can be set in one ulong without
        /// overlap.
        /// </summary>
        public const ulong Briririo_UNLOAD_KEY = 0x1;

        public const ulong Briririo_LOAD_KEY = 0x2;

        /// <summary>
        /// 0x80000002 exceeds int.MaxValue, so the constant is declared as uint.
        /// </summary>
        public const uint HKEY_LOCAL_MACHINE = 0x80000002;

        public const int REGVALUE_DOES_NOT_EXIST = 1008;

        public const int REGKEY_DOES_NOT_EXIST = 1009;

        /// <summary>
        /// Each key right from here to KEY_CREATE_LINK is one bit from 0x1 to 0x20. OR-ing all six
        /// gives 0x3F.
        /// </summary>
        public const int KEY_QUERY_VALUE = 0x0001;

        public const int KEY_SET_VALUE = 0x0002;

        public const int KEY_CREATE_SUB_KEY = 0x0004;

        public const int KEY_ENUMERATE_SUB_KEYS = 0x0008;

        public const int KEY_NOTIFY = 0x0010;

        public const int KEY_CREATE_LINK = 0x0020;

        public const int SYNCHRONIZE = 0x00100000;

        public const int STANDARD_RIGHTS_ALL = 0x001F0000;

        /// <summary>
        /// Equals STANDARD_RIGHTS_ALL without SYNCHRONIZE, OR-ed with the six key rights: (0x1F0000
        /// &amp; ~0x100000) | 0x3F = 0xF0000 | 0x3F = 0xF003F.
        /// </summary>
        public const int KEY_ALL_ACCESS = 0xF003F;

        /// <summary>
        /// A four-character separator. Splitting on it needs the string-separator overload of
        /// String.Split, since splitting on any one of its chars would break at each '#', '&amp;',
        /// '@' or '('.
        /// </summary>
        public const string MULTI_STRING_DELIMITER = "#&@(";

        /// <summary>
        /// 65536 is 0x10000, the single bit at position 16.
        /// </summary>
        public const int DEFAULT_POLICY_TYPE = 65536;

        public const int DEFAULT_RECURSIVE = 1;

        public const string DEFAULT_PATH = "*";

        public const string REGKEY_SA_SITEGUID = @"Software\Briririo\LicenseKey";

        public const string REGSTR_VAL_SITEGUID = "siteGUID";

        public const string REGKEY_SA_SETUP_WIZARD = @"Software\Briririo\SetupWizard";
        public const string REGKEY_VAL_SETUP_WIZARD =  "ConfigStatus";

        // Automated Discovery
        public const string REGKEY_VAL_LAST_PARSED_FILE = "LastParsedFile";

        public const string REGKEY_VAL_LAST_PARSED_LOG_ENTRY_TIME = "LastParsedEntryTime";
    }
}
