/*
 * Defines the row shapes stored in Azure Table storage through TableEntity, and each keyed
 * constructor sets PartitionKey and RowKey. License and LMS master rows take one partition per
 * type, named after the runtime class, and are keyed by customer or LMS identifier. Site and
 * connection rows are partitioned by customer ID. Public read-write properties become the stored
 * columns.
 */
using System;
using Microsoft.WindowsAzure.Storage.Table;

namespace LMServerService.Models
{
    public class LicenseMasterEntity : TableEntity
    {
        public LicenseMasterEntity(string customerID)
        {
            // GetType().Name gives the runtime class name, so every row of this type lands in one
            // partition, and a derived class would get its own partition.
            this.PartitionKey = this.GetType().Name;
            this.RowKey = customerID;
        }
        /// <summary>
        /// The parameterless constructor lets the table client create instances when it reads rows
        /// back.
        /// </summary>
        public LicenseMasterEntity()
        {

        }
        public string CustomerName { get; set; }
        public int EdgeCount{get; set;}
        public int CoreCount { get; set; }
        public int CSGCount { get; set; }
        public int UserCount { get; set; }
        public int BackendCapacity { get; set; }
        public DateTime LicenseExpiryDate{get; set;}
        public int LicenseExtDuration { get; set; }
        public string Comments { get; set; }
    }

    public class SiteMasterEntity : TableEntity
    {
        public SiteMasterEntity(string customerID, string siteGUID)
        {
            // Grouping by customer keeps all of a customer's sites in one partition, and the site
            // GUID must be unique within it.
            this.PartitionKey = customerID;
            this.RowKey = siteGUID;
        }
        public SiteMasterEntity()
        {

        }
        public string IPAddress { get; set; }
        public string HostName { get; set; }
        public DateTime LastAccessTime { get; set; }
        public string Role { get; set; }

    }
    public class SiteMetricsEntity : TableEntity
    {
        public SiteMetricsEntity(string customerID, string siteGUID)
        {
            this.PartitionKey = customerID;
            this.RowKey = siteGUID;
        }
        public SiteMetricsEntity()
        {

        }
        public string HostName { get; set; }
        public int CPUCount {get; set;}
        public long TotalMemory {get; set;}
        public long AvailableMemory {get; set;}
        public long MemoryInUse {get; set;}
        public string WindowsVersion {get; set;}
        public string ProductVersion {get; set;}
        public string BackendInfo { get; set; }
        public string BriririoConfigInfo { get; set; }
        public string Role { get; set; }
        public DateTime LastAccessTime { get; set; }
    }

    public class LMSMasterEntity : TableEntity
    {
        public LMSMasterEntity(string lmsGUID)
        {
            this.PartitionKey = this.GetType().Name;
            this.RowKey = lmsGUID;
        }
        public LMSMasterEntity()
        {
        }
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string HostName { get; set; }
        public string IPAddress { get; set; }
        public string LicenseType { get; set; }
    }

    public class ConnectionInfoEntity : TableEntity
    {
        public ConnectionInfoEntity(string customerID,string connectionInfo)
        {
            this.PartitionKey = customerID;
            // RowKey is the decimal text of the string's hash code, possibly with a leading minus
            // sign, so equal strings hashed in the same process map to the same row. A null
            // connectionInfo throws here.
            this.RowKey = connectionInfo.GetHashCode().ToString();
            this.ResourceConnectionInfo = connectionInfo;
        }
        public ConnectionInfoEntity()
        {
        }
        public string Mode { get; set; }
        public string ResourceConnectionInfo { get; set; }
    }
}
