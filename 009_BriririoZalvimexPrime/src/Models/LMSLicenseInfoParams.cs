/*
 * LicenseInfoSummary is the license report returned by GetLMSLicenseInfo. It holds customer
 * details, an edge count, an expiry date and one row per site. LicenseRunSyncParams pairs a
 * customer ID with a site GUID.
 */
using System;
using System.ServiceModel;

namespace Briririo.Zalvimex.Prime.Models
{
    public class LicenseInfoSummary
    {
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public int EdgeCount { get; set; }
        public DateTime LicenseExpiryDate { get; set; }
        public SiteSummary[] siteSummary { get; set; }
        public class SiteSummary
        {
            public string SiteIdentifier { get; set; }
            public string IPAddress { get; set; }
            public string HostName { get; set; }
            public string LastAccessTime { get; set; }
            public string Role { get; set; }
        }

        /// <summary>
        /// Every field starts as a "-" placeholder, 0 or DateTime.MinValue, and siteSummary holds
        /// one placeholder row, so readers of an unfilled summary get dashes instead of nulls.
        /// </summary>
        public LicenseInfoSummary()
        {
            CustomerID = "-";
            CustomerName = "-";
            EdgeCount = 0;
            LicenseExpiryDate = new DateTime();
            siteSummary = new SiteSummary[1] { new SiteSummary() };
            siteSummary[0].SiteIdentifier = "-";
            siteSummary[0].LastAccessTime = "-";
            siteSummary[0].Role = "-";
            siteSummary[0].HostName = "-";
            siteSummary[0].IPAddress = "-";
        }


    }

    public class LicenseRunSyncParams
    {
        public string CustomerID { get; set; }
        public string SiteGUID { get; set; }

    }
}
