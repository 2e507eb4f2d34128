/*
 * Declares plain data classes that carry request, settings and summary values, mostly as flat sets
 * of public fields or properties. Only two constructors hold logic. InfluxDataFormat starts with
 * empty dictionaries, and LicenseInfoSummary starts with dash placeholders and one placeholder
 * site, so an unfilled summary still has displayable values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace LMServerService.Models
{
    public class LMSMetricsDataParams
    {
        public string host;
        /// <summary>
        /// Each metric entry is a name with field and tag maps, and logs holds untyped objects.
        /// </summary>
        public IList<InfluxDataFormat> metrics; 
        public IList<object> logs;
    }

    public class InfluxDataFormat
    {
        public string name;
        public IDictionary<string, object> fields;
        public IDictionary<string, string> tags;
        /// <summary>
        /// Both maps start empty, so entries can be added right away without a null check.
        /// </summary>
        public InfluxDataFormat()
        {
            fields = new Dictionary<string, object>();
            tags = new Dictionary<string, string>();
        }

    }

    /// <summary>
    /// Serializable enables runtime serialization. JsonObject with no arguments keeps the
    /// Newtonsoft default of serializing every public member.
    /// </summary>
    [Serializable]
    [JsonObject]
    public class LicenseConfigParams
    {
        public string SKU { get; set; }
        public string StorageAccountName { get; set; }
        public string ResourceGroupName { get; set; }
        public string VmName { get; set; }
    }

    public class AzureLicenseConfigParams
    {
        public string licensetype { get; set; }
        public string subid { get; set; }
        public string rgpname { get; set; }
        public string vmname { get; set; }
        public string username { get; set; }
        /// <summary>
        /// The password travels as a plain string property alongside the other fields.
        /// </summary>
        public string userpwd { get; set; }
        public string customerid { get; set; }
    }
    public class OnPremLmsRegistrationParams
    {
        public string custid { get; set; }
    }
    public class UpdateProgress
    {
        public int ProgressValue { get; set; }
        public string ProgressMsg { get; set; }
    }
    public class LicenseInfoSummary
    {
        public class SiteSummary
        {
            public string SiteIdentifier { get; set; }
            public string IPAddress { get; set; }
            public string HostName { get; set; }
            public string LastAccessTime { get; set; }
            public string Role { get; set; }
            public string LicenseState { get; set; }
        }
        /// <summary>
        /// Text fields become "-", EdgeCount becomes 0 and LicenseExpiryDate becomes
        /// DateTime.MinValue, so an unfilled summary still serializes with visible values.
        /// </summary>
        public LicenseInfoSummary()
        {
            CustomerID = "-";
            CustomerName = "-";
            EdgeCount = 0;
            LicenseExpiryDate = default(DateTime);
            Comments = "-";

            // The array holds exactly one dash-only site, and assigning siteSummary replaces the
            // whole array.
            siteSummary = new SiteSummary[1];
            siteSummary[0] = new SiteSummary();
            siteSummary[0].SiteIdentifier = "-";
            siteSummary[0].LastAccessTime = "-";
            siteSummary[0].Role = "-";
            siteSummary[0].HostName = "-";
            siteSummary[0].IPAddress = "-";
            siteSummary[0].LicenseState = "-";
        }

        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public int EdgeCount { get; set; }
        public DateTime LicenseExpiryDate { get; set; }
        public string Comments { get; set; }
        public SiteSummary[] siteSummary { get; set; }

    }
    public class LicenseNotificationParam
    {
        public string ErrorString { get; set; }
        public int ElapsedDuration { get; set; }
        public int TotalDuration { get; set; }
    }
    public class SiteMetricsParams
    {
        public string CustomerID { get; set; }
        public string SiteGUID { get; set; }
        public string HostName { get; set; }
        public int CPUCount { get; set; }
        public long TotalMemory { get; set; }
        public long AvailableMemory { get; set; }
        public long MemoryInUse { get; set; }
        public string WindowsVersion { get; set; }
        public string ProductVersion { get; set; }
        public string BackendInfo { get; set; }
        public string BriririoConfigInfo { get; set; }
        public string Role { get; set; }
        /// <summary>
        /// LastAccessTime is text here but a DateTime in SiteMetricsEntity, so copying between the
        /// two needs a parse or format step.
        /// </summary>
        public string LastAccessTime { get; set; }
    }
    public class AdvancedSettingsParams
    {
        public string proxyip { get; set; }
    }

    public class LicenseRunSyncParams
    {
        public string CustomerID { get; set; }
        public string SiteGUID { get; set; }
    }
    public class GaldaLorLMSRegInfoParams
    {
        public string mode { get; set; }
        public string customerId { get; set; }
        public string customerName { get; set; }
    }

    public class GaldaLorConnectionInfoParams
    {
        public string connectionInfo { get; set; }
    }
    public class GaldaLorNSSCredentials
    {
        public string userName { get; set; }
        public string password { get; set; }
        public bool updateCreds { get; set; }
    }
    public class GaldaLorZuoraSubscription
    {
        public string subscriptionNumber { get; set; }
    }
    public class CloudManagerAccount
    {
        public string accountName { get; set; }
    }
    public class GaldaLorDeregisterParams
    {
        public string customerId { get; set; }
        public string lmsIP { get; set; }
    }

    [Serializable]
    [JsonObject]
    public class StorageConfigParams
    {
        public string StorageAccountURL { get; set; }
        public string StorageAccountUserName { get; set; }
        /// <summary>
        /// The account key is a plain string property and is serialized along with the rest of the
        /// object.
        /// </summary>
        public string StorageAccountKey { get; set; }
        public string ShareName { get; set; }
    }
}
