namespace LMClientService.Models
{
    /// <summary>
    /// The class containing the auto configuration details of the 
    /// LMClient.
    /// </summary>
    public class AutoConfigParameters
    {
        /// <summary>
        /// Gets or sets the IP-Address of the LMClient.
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Gets or sets the HostName of the LMClient.
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the Timestamp of the LMClient.
        /// </summary>
        public string LastAccessTime { get; set; }

        /// <summary>
        /// Gets or sets the Role of the site in which the LMClient
        /// is running.
        /// </summary>
        public string Role { get; set; }

        /// <summary>
        /// This will be same as CustomerID for this table.
        /// </summary>
        public string PartitionKey { get; set; }

        /// <summary>
        /// This will be same as SiteGuID for this table.
        /// </summary>
        public string RowKey { get; set; }

        /// <summary>
        /// Gets or sets the Timestamp of the record inserted in the table.
        /// </summary>
        public string Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of the record inserted.
        /// </summary>
        public string ETag { get; set; }
    }
}
