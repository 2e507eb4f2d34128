using System;

namespace Briririo.Zalvimex.Prime
{
    /// <summary>
    /// Registry keys, value names and service names of the TUM client and server and the TAFS
    /// driver. Where Defs or another reader of the same value names it, the same string is used.
    /// </summary>
    public sealed class TUMConstants
    {
        // Keys
        public const string TUM_CLIENT_REG_KEY = Defs.REGKEY_SA_TUM_CLIENT;
        public const string TUM_SYSID_KEY = Defs.REGKEY_SA_CLIENT_SYSID;
        public const string TUM_SERVER_DB_KEY = Defs.REGKEY_SA_SERVERDB;
        public const string TUM_SITEKEY_KEY = Defs.REGKEY_SA_SITEKEY;
        public const string TAFS_REG_KEY = Defs.KEY_CACHEFS;
        public const string TAFS_REG_KEY_FOLDER = Defs.KEY_CACHEFS;
        public const string TAFS_CACHE_SETTINGS_KEY = Defs.REGKEY_SA_CACHESETTINGS;
        public const string TUM_CORE_LOG_LEVEL_REGKEY = Defs.REGKEY_SA_TUM_SERVER;
        public const string TUM_EDGE_LOG_LEVEL_REGKEY = Defs.REGKEY_SA_TUM_CLIENT;

        // Values of the Sysid key
        public const string TUM_SYSID = Defs.REGSTR_VAL_SYSID;
        public const string SERVER_SSL_FLAG = "ServerSSLFlag";
        public const string EDGESYNC_ISMASTER = Defs.REGSTR_VAL_ISMASTER;
        public const string EDGESYNC_MASTERIP = Defs.REGSTR_VAL_MASTER_IPADDRESS;
        public const string EDGESYNC_METADATAONLY = Defs.REGSTR_VAL_METADATA_ONLY;
        public const string EDGESYNC_CLIENTSCONNECTED = Defs.REGSTR_VAL_CLIENTS_CONNECTED;

        // Values of a server key under the server db
        public const string USESSL = Defs.REGSTR_VAL_SERVER_USESSL;
        public const string NETOPT_DR_INTERFACE = Defs.REGSTR_VAL_SERVER_DR_IPADDRESS;

        // Values of the TAFS key
        public const string QOS_WRITE_BYTE_RATE_KEY = Defs.QOS_WRITE_BYTE_RATE_KB;
        public const string QOS_WRITE_BYTE_MAX_KEY = Defs.QOS_WRITE_BYTE_MAX_KB;
        public const string QOS_FETCH_BYTE_RATE_KEY = Defs.QOS_FETCH_BYTE_RATE_KB;
        public const string QOS_FETCH_BYTE_MAX_KEY = Defs.QOS_FETCH_BYTE_MAX_KB;
        public const string QOS_FLUSH_BYTE_RATE_KEY = Defs.QOS_FLUSH_BYTE_RATE_KB;
        public const string QOS_FLUSH_BYTE_MAX_KEY = Defs.QOS_FLUSH_BYTE_MAX_KB;
        public const string TAFS_REG_KEY_EagerMatchExpression = Defs.REGVAL_EagerAttributeMatchExpressions;
        public const string LAZY_WRITE_PERIOD_KEY = "LazyWritePeriod";
        public const string TAFS_DISCONNECTEDMODE = "DisconnectedMode";
        public const string TAFS_ENABLEQUOTASUPPORT = "EnableQuotaSupport";
        public const string LOCAL_FOLDER = Defs.REGVAL_LOCAL_FSROOTPATH;
        public const string CACHE_SIZE = Defs.CACHE_SIZE;

        // Values of the TUM client key
        public const string CACHE_CLEANER_START_HOUR_KEY = Defs.CACHE_START_HOUR;
        public const string CACHE_CLEANER_STOP_HOUR_KEY = Defs.CACHE_STOP_HOUR;
        public const string CACHE_MAX_PERCENTAGE_KEY = Defs.CACHE_DSK_MAX_PERCENTAGE;
        public const string CACHE_HIGHWATER_PERCENTAGE_KEY = Defs.CACHE_DSK_HARD_MAX_PERCENTAGE;
        public const string CACHE_PURGE_PERCENT_KEY = Defs.REGKEY_VAL_CACHE_PURGE_PERCENT_FREE;
        public const string TUM_MASKEDON_KEY = "MaskedOn";
        public const string TUM_MASKEDOFF_KEY = "MaskedOff";
        public const int ABE_FLAG = 1;

        // Cache state reported by GetCacheState
        public const int CACHE_STATE_RO = 0;
        public const int CACHE_STATE_RW = 1;

        // Local cache disk check: no configured size means no minimum free space
        public const long CACHE_SIZE_DEFAULT = 0;
        public const string LOCAL_STORAGE_DRIVE_TYPE = "Fixed";
        public const string LOCAL_STORAGE_DRIVE_SYSTEM_TYPE = "NTFS";

        // Services
        public const string PRIME_SERVICE_NAME = "TService";
        public const string LMC_SERVICE_NAME = "LMCService";
        public const string IXDADOR_SERVICE_NAME = "IxdaDorService";

        // WMI provider of the TUM debug level
        public const string EDGE_MI_PROVIDER_NAMESPACE = @"root\EdgeMIProvider";
        public const string CORE_MI_PROVIDER_NAMESPACE = @"root\CoreMIProvider";
        public const string EDGE_MI_PROVIDER_CLASS = "EdgeMIProvider";
        public const string PRIME_MI_PROVIDER_PROPERTY_DEBUGLEVEL = "DebugLevel";
    }
}
