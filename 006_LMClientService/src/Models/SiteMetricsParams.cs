using System;

namespace LMClientService.Models
{
    /// <summary>
    /// Contains site metrics to be uploaded to the LMS instance.
    /// </summary>
    public class SiteMetricsParams
    {
        /// <summary>
        /// Gets or sets the CustomerID of the configured customer.
        /// </summary>
        public string CustomerID { get; set; }

        /// <summary>
        /// Gets or sets the SiteGUID of the configured site.
        /// </summary>
        public string SiteGUID { get; set; }

        /// <summary>
        /// Gets or sets the HostName of the LMClient.
        /// </summary>
        public string HostName { get; set; }
        
        /// <summary>
        /// Gets or sets the number of installed CPUs.
        /// </summary>
        public int CPUCount { get; set; }

        /// <summary>
        /// Gets or sets the Total available physical memory in the Machine
        /// in bytes.
        /// </summary>
        public Int64 TotalMemory { get; set; }

        /// <summary>
        /// Gets or sets the free available physical memory in the Machine
        /// in bytes.
        /// </summary>
        public Int64 AvailableMemory { get; set; }

        /// <summary>
        /// Gets or sets the memory in use in the machine.
        /// </summary>
        public Int64 MemoryInUse { get; set; }

        /// <summary>
        /// Gets or sets the version of the windows machine in which the
        /// LM Client is running.
        /// </summary>
        public string WindowsVersion { get; set; }

        /// <summary>
        /// Gets or sets the installed product version.
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// Gets or sets the installed backend.
        /// </summary>
        public string BackendInfo { get; set; }

        /// <summary>
        /// Gets or sets the installed configuration of the Briririo client application.
        /// </summary>
        public string BriririoConfigInfo { get; set; }

        /// <summary>
        /// Gets or sets the role in which the LM Client is running.
        /// </summary>
        public string Role { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of the record inserted.
        /// </summary>
        public string LastAccessTime { get; set; }
    }
}
