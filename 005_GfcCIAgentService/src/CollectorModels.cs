namespace GfcCIAgentService
{
    /// <summary>
    /// State of one GFC Windows service (GFCPerformanceDataCollector.GetGFCServiceDetails).
    /// </summary>
    public class GFCServices
    {
        public string ServiceName { get; set; }
        public string DisplayName { get; set; }
        public string Status { get; set; }
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Licence summary of the local licence server (MgtServerInfoDataCollector.InjectLicenseInfo).
    /// </summary>
    public class LicenseInfo
    {
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public string LicenseExpiryDate { get; set; }
        public int EdgeCount { get; set; }
        public string Comments { get; set; }
        public int RegisteredEdges { get; set; }
    }

    /// <summary>
    /// One site registered with the local licence server (MgtServerInfoDataCollector.InjectSiteSummary).
    /// </summary>
    public class SiteDetails
    {
        public string CustomerID { get; set; }
        public string HostName { get; set; }
        public string IPAddress { get; set; }
        public string Role { get; set; }
        public string LastAccessTime { get; set; }
    }
}
