// 007's CIAPILogger (GfcCIAPI.log, unused by 007) is this service's PrilaRiaLogger; its
// Program.EventLogger is this service's Program.
global using PrilaRiaLogger = LMServerService.Logger.CIAPILogger;
global using GfcCIAgentService;
using System;
using System.Net;
using EventLoggerLib;
using Newtonsoft.Json;
using System.ServiceProcess;
using FTLSummaryGenerator;

namespace GfcCIAgentService
{      
    /// <summary>
    /// Service entry point; the static EventLogger is created when the Program type is first used
    /// and is shared by any code referring to Program.EventLogger.
    /// </summary>
    internal static class Program
    {
        public static EventViewerLogger EventLogger = new EventViewerLogger("Briririo", "CIService");
        /// <summary>
        /// Hands the one CIAgentService instance to ServiceBase.Run, which blocks until the service
        /// stops; the process is meant to be started by the Windows Service Control Manager.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new CIAgentService() };
            ServiceBase.Run(ServicesToRun);
        }
    }

    public class ConnectedCores
    {
        public string FabricID { get; set; }
        public string IPAddress_FQDN { get; set; }
        public double ConnectionLatency { get; set; }
    }

    public class NodeDetails
    {
        public string FQDN { get; set; }
        public string IPAddress { get; set; }
    }

    /// <summary>
    /// Inherits FQDN and IPAddress from NodeDetails and adds a latency, whereas ConnectedCores does
    /// not derive from NodeDetails and keeps address and name in one IPAddress_FQDN string.
    /// </summary>
    public class ConnectedEdges : NodeDetails
    {
        public double ConnectionLatency { get; set; }
    }

    /// <summary>
    /// With default Newtonsoft.Json settings these snake_case property names become the JSON keys
    /// verbatim, so renaming a property changes the output.
    /// </summary>
    public class Processor
    {
        public double percent_idle_time { get; set; }
        public double percent_interrupt_time { get; set; }
        public double percent_privileged_time { get; set; }
        public double percent_user_time { get; set; }
        public double percent_processor_time { get; set; }
        public double percent_dpc_time { get; set; }
    }

    public class PhysicalDisk
    {
        public double disk_read_bytes_persec { get; set; }
        public double disk_write_bytes_persec { get; set; }
        public double current_disk_queue_length { get; set; }
        public double disk_read_persec { get; set; }
        public double disk_write_persec { get; set; }
        public double percent_disk_time { get; set; }
        public double percent_disk_read_time { get; set; }
        public double percent_disk_write_time { get; set; }
    }

    /// <summary>
    /// Most counters are int, capped at 2,147,483,647; only Bytes_total_persec is long, so
    /// 3,000,000,000 fits there but not in any other counter.
    /// </summary>
    public class win_net
    {
        public int Bytes_received_persec { get; set; }
        public int Bytes_sent_persec { get; set; }
        public long Bytes_total_persec { get; set; }
        public int Packets_received_persec { get; set; }
        public int Packets_sent_persec { get; set; }
        public int Packets_received_discarded { get; set; }
        public int Packets_outbound_discarded { get; set; }
        public int Packets_received_errors { get; set; }
        public int Packets_outbound_errors { get; set; }
    }

    public class Win_updates
    {
        public String Date { get; set; }
        public int ResultCode { get; set; }
        public String Result { get; set; }
        public String Title { get; set; }
        public int OperationCode { get; set; }
        public String Operation { get; set; }
        public int RevisionNumber { get; set; }
        public String UpdateId { get; set; }
        public Int64 DateFileTime { get; set; }
    }

    public class EdgeFileTransferSummary
    {
        public string EntryTime { get; set; }
        public string FileType { get; set; }
        public string Direction { get; set; }
        public string Backend { get; set; }
        public string Share { get; set; }
        public string Core { get; set; }
        public int Count { get; set; }
        public ulong MinSize { get; set; }
        public ulong MaxSize { get; set; }
        public double AvgSize { get; set; }
    }

    public class CoreFileTransferSummary
    {
        public string EntryTime { get; set; }
        public string FileType { get; set; }
        public string Direction { get; set; }
        public string Backend { get; set; }
        public string Share { get; set; }
        public string Edge { get; set; }
        public int Count { get; set; }
        public ulong MinSize { get; set; }
        public ulong MaxSize { get; set; }
        public double AvgSize { get; set; }

        /// <summary>
        /// Fills a summary by reflection from one pipe-separated row of name:value pairs. Example:
        /// "Count:5 | Edge:h1 | MaxSize:900" sets Count=5, Edge="h1", MaxSize=900. Names match
        /// case-insensitively, unknown names are ignored, absent names leave defaults (null
        /// strings, zeros), and a name repeated in the row keeps its last value.
        /// </summary>
        public static CoreFileTransferSummary GetCoreFileTransferSummaryDetails(string FileTransferSummaryRow)
        {
            CoreFileTransferSummary objCoreFileTransferSummary = new CoreFileTransferSummary();

            try
            {
                foreach (string item in FileTransferSummaryRow.Split('|'))
                {
                    // The limit of 2 splits only at the first colon, so "EntryTime:10:15:00" keeps
                    // the value "10:15:00" whole. An item with no colon yields one element and
                    // throws only if its text equals a property name, when property[1] is read.
                    string[] property = item.Trim().Split(new[] { ':' }, 2);

                    // Convert parses with the current culture, so "2.5" reads differently where
                    // the decimal separator is a comma; text that is not a number or overflows the
                    // target type throws.
                    foreach (var objPropertyInfo in objCoreFileTransferSummary.GetType().GetProperties())
                    {
                        // Checking the property's name in lower case to avoid the case sensitivity.
                        if (objPropertyInfo.Name.ToLower() == property[0].ToString().ToLower())
                        {
                            // Checking whether the data (Property's Type) matches with the expected data type else convert before sending it further.
                            if (objPropertyInfo.PropertyType == typeof(int))
                                objPropertyInfo.SetValue(objCoreFileTransferSummary, Convert.ToInt32(property[1]));
                            else if (objPropertyInfo.PropertyType == typeof(ulong))
                                objPropertyInfo.SetValue(objCoreFileTransferSummary, Convert.ToUInt64(property[1]));
                            else if (objPropertyInfo.PropertyType == typeof(double))
                                objPropertyInfo.SetValue(objCoreFileTransferSummary, Convert.ToDouble(property[1]));
                            else
                                objPropertyInfo.SetValue(objCoreFileTransferSummary, property[1]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null row or a bad number, stops the parse at that item
                // and is only logged; the caller is not told.
                string err = "[EventLogMonitor.GetCoreFileTransferSummaryDetails] Error occured while getting Core file transfer summary details.";
                PrilaRiaLogger.Instance.log.Error(err);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }

            // After a failure this object is partly filled: properties set before the failing item
            // keep their values, later ones stay default.
            return objCoreFileTransferSummary;
        }
    }

    public class FileTransferDetails
    {
        public string EntryTime { get; set; }
        public string EntryType { get; set; }
        public string TransferResult { get; set; }
        public uint ErrorCode { get; set; }
        public string Peer { get; set; }
        public string TransferType { get; set; }
        public string ModeType { get; set; }
        public string FileLocation { get; set; }
        public string Backend { get; set; }
        public string Share { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public ulong FileSize { get; set; }
        public ulong BytesTransferred { get; set; }
        public double TransferEfficiencyPerc { get; set; }
        public string UserSID { get; set; }
    }

    /// <summary>
    /// Holds host-level tags in private static properties and exposes them as a name-to-value
    /// dictionary. GetGlobalTagCollection finds tags by reflecting over non-public static
    /// properties, so any such property added here becomes a tag under its exact name, while the
    /// public TagCollection is excluded. Call SetServerRole before Initialize, and Initialize
    /// before RefreshGlobalTagCollection.
    /// </summary>
    public static class GlobalTags
    {
        private static string Agent_version { get; set; }
        private static string Server_ip { get; set; }
        private static string Server_name { get; set; }
        private static string Server_os { get; set; }
        private static string Server_gfc_version { get; set; }
        private static string Server_role { get; set; }

        private static System.Collections.Generic.Dictionary<string, string> _tagCollection;
        public static System.Collections.Generic.Dictionary<string, string> TagCollection
        {
            get { return _tagCollection; }
            set { _tagCollection = value; }
        }

        /// <summary>
        /// Stores the raw IntendedRole registry value in Globals.GFCRole and sets Server_role,
        /// appending lms when IsLMSConfigured: "X" becomes "X | lms", empty becomes "lms", and
        /// without LMS the value is kept, possibly empty. A failed read, such as a non-string value
        /// breaking the cast, is swallowed and leaves Globals.GFCRole untouched.
        /// </summary>
        public static void SetServerRole(bool IsLMSConfigured)
        {
            string GFCrole = "";
            try
            {
                GFCrole = (string)RegistryHelper.GetRegistryValue("SOFTWARE\\Briririo\\LicenseClient", "IntendedRole");
                if (GFCrole == null)
                    GFCrole = "";
                GfcCIAgentService.Globals.GFCRole = GFCrole;
            }
            catch { }
            // The combined case must be tested first: if the empty case ran first it would set
            // "lms" and this check would then turn it into "lms | lms".
            if (IsLMSConfigured && !string.IsNullOrEmpty(GFCrole))
                GFCrole = GFCrole + " | lms";
            if (IsLMSConfigured && string.IsNullOrEmpty(GFCrole))
                GFCrole = "lms";
            // Server_role is never null after this call, which GetGlobalTagCollection needs
            // because it calls ToString on every tag value.
            GlobalTags.Server_role = GFCrole;
        }

        /// <summary>
        /// Fills the remaining tags from the host and builds the dictionary. If SetServerRole has
        /// not run, Server_role is null and building the dictionary throws; that, like any failure
        /// here, is logged and rethrown to the caller.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                Agent_version = GfcCIAgentService.Globals.AgentVersion;
                Server_name = Dns.GetHostName();
                Server_ip = CommonHelpers.GetLocalIPAddress();
                Server_os = CommonHelpers.GetOSFriendlyName();
                Server_gfc_version = CommonHelpers.GetGFCVersion();
                _tagCollection = new System.Collections.Generic.Dictionary<string, string>();
                _tagCollection = GetGlobalTagCollection();
                CommonHelpers.GetCacheMountPoint();

                PrilaRiaLogger.Instance.log.Information("[GlobalTags.Initialize()] ServerName : {0}, IP : {1}, OS : {2}, gfc_version : {3}, agent_version : {4}, server_role : {5}", Server_name, Server_ip, Server_os, Server_gfc_version, Agent_version, Server_role);
            }
            catch (Exception ex)
            {
                string err = "[GlobalTags.Initialize()] Error occured while getting global tags.";
                PrilaRiaLogger.Instance.log.Error(err);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());

                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds the dictionary from the tag values as they stand; host name, IP, OS and version
        /// are not re-read, so only changes such as a later SetServerRole show up. The old
        /// dictionary is cleared first, so a caller still holding it sees it empty. Failures,
        /// including a call before Initialize, are logged, not rethrown.
        /// </summary>
        public static void RefreshGlobalTagCollection()
        {
            try
            {
                _tagCollection.Clear();
                _tagCollection = GetGlobalTagCollection();
            }
            catch (Exception ex)
            {
                string err = "[GlobalTags.RefreshGlobalTagCollection()] Error occured while getting global tags.";
                PrilaRiaLogger.Instance.log.Error(err);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// The local dictionary shadows the field, so the field changes only where a caller assigns
        /// the result; a null tag value throws here.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> GetGlobalTagCollection()
        {
            System.Collections.Generic.Dictionary<string, string> _tagCollection = new System.Collections.Generic.Dictionary<string, string>();

            foreach (var objPropertyInfo in typeof(GlobalTags).GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static))
            {
                _tagCollection.Add(objPropertyInfo.Name, objPropertyInfo.GetValue(null).ToString());
            }

            return _tagCollection;
        }
    }

    public class LMSMetricsData
    {
        public string host;
        public System.Collections.Generic.IList<InfluxDataFormat> metrics;
        public System.Collections.Generic.IList<object> logs;
    }
    public class CIMetricsData
    {
        public System.Collections.Generic.List<InfluxDataFormat> metrics;
    }
    public class MetricsData
    {
        public System.Collections.Generic.List<object> metrics;
    }

    /// <summary>
    /// The constructor creates empty fields and tags so callers can add entries without null
    /// checks.
    /// </summary>
    public class InfluxDataFormat
    {
        public InfluxDataFormat()
        {
            this.fields = new System.Collections.Generic.Dictionary<string, object>();
            this.tags = new System.Collections.Generic.Dictionary<string, string>();
            // A reading is stamped, in UTC, when the object is created, not when it is sent.
            timestamp = ToEpoch(DateTime.UtcNow);
        }
        /// <summary>
        /// Returns whole seconds since the Unix epoch, treating the input as UTC because
        /// subtraction ignores DateTime.Kind; 90.9 seconds after the epoch gives 90 after the cast
        /// truncates, and earlier dates give negative numbers.
        /// </summary>
        public static long ToEpoch(DateTime dateTime)
        {
            return (long)(dateTime - new DateTime(1970, 1, 1)).TotalSeconds;
        }
        public string name;
        public System.Collections.Generic.IDictionary<string, object> fields;
        public System.Collections.Generic.IDictionary<string, string> tags;
        public long timestamp { get; set; }
    }

    public class GFCEventLogEntry
    {
        public string source { get; set; }
        public string type { get; set; }
        public string message { get; set; }
        public string gfcrole { get; set; }
        public int index { get; set; }
        public long eventid { get; set; }
        public string entrytype { get; set; }
        public long instanceid { get; set; }
        public string machinename { get; set; }
        public long timestamp { get; set; }
    }
}
