using FTLSummaryGenerator;

namespace GfcCIAgentService
{
    /// <summary>
    /// Values the service shares between its start, its collectors and the uploader.
    /// </summary>
    public static class Globals
    {
        public const string REGKEY_CI_CONFIG = @"Software\Briririo\CIConfig";
        public const string REGSTR_VAL_CI_BASE_URL = "CIBaseUrl";
        public const string REGSTR_VAL_CI_API_KEY = "CIApiKey";

        public static string BaseUrl { get; set; }
        public static string ApiKey { get; set; }
        public static string AgentVersion { get; set; }
        public static string GFCRole { get; set; } = "";

        /// <summary>Event-log index EventLogDataCollector reads from.</summary>
        public static int LastEventLogIndex { get; set; }
        /// <summary>Event-log index FileTransfersDetailsDC reads from, kept apart so each collector sees every entry.</summary>
        public static int LastFileTransferLogIndex { get; set; }

        public static int ConnectedEdgesCount { get; set; }
        public static int ConnectedUsersCount { get; set; }

        /// <summary>
        /// Reads the ingest API's base URL and key from HKLM\Software\Briririo\CIConfig.
        /// </summary>
        public static void Load()
        {
            BaseUrl = (string)RegistryHelper.GetRegistryValue(REGKEY_CI_CONFIG, REGSTR_VAL_CI_BASE_URL);
            ApiKey = (string)RegistryHelper.GetRegistryValue(REGKEY_CI_CONFIG, REGSTR_VAL_CI_API_KEY);
            AgentVersion = typeof(Globals).Assembly.GetName().Version.ToString();
        }
    }
}
