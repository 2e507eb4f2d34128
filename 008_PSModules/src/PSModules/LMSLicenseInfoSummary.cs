/*
 * Holds a customer's ID, name, edge count and license expiry date as plain properties.
 */
using System;

namespace PSModules
{
    public class LMSLicenseInfoSummary
    {
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public int EdgeCount { get; set; }
        public DateTime LicenseExpiryDate { get; set; }
    }
}
