/*
 * Reads license data from the license API on the local machine and turns it into Influx records
 * appended to a list seeded by the caller. Collect runs only when CommonHelpers reports the
 * license service configured. It fetches the summary synchronously over the shared static
 * HttpClient and, when customer ID and name are both set, adds one license record and then one
 * record per site. InjectLicenseInfo must run before InjectSiteSummary because it stores the
 * customer ID in a static field that the site records copy. The constructor also adds a
 * process-wide certificate validation handler, and every failure on the Collect path is logged and
 * rethrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using LMServerService.Models;

namespace GfcCIAgentService
{
    /// <summary>
    /// MgtServerInfo Karaf collector for GFC data streaming
    /// IDataCollectorHelper impliments MgtServerInfo Interface to parse the data to convert into inlfux format 
    /// </summary>
    public class MgtServerInfoDataCollector : IDataCollectorHelper<InfluxDataFormat>
    {
        #region Properties
        /// <summary>
        /// Static, so shared by every instance: each constructor resets it to empty,
        /// InjectLicenseInfo sets it, and InjectSiteSummary reads it.
        /// </summary>
        private static string CustomerID;

        public List<InfluxDataFormat> DataCollection { get; private set; }

        public MgtServerInfoDataCollector(IList<InfluxDataFormat> influxDatas)
        {
            this.DataCollection = influxDatas.ToList();

            // Added to the process-wide ServicePointManager callback, so it applies to every
            // request in the process, and each new instance adds another handler. Certificates
            // with no policy errors pass; otherwise the result is true only when the sender is an
            // HttpWebRequest whose URI is a loopback address such as 127.0.0.1.
            ServicePointManager.ServerCertificateValidationCallback += delegate (object sender,
                                                   X509Certificate cert,
                                                   X509Chain chain,
                                                   SslPolicyErrors sslPolicyErrors)
            {
                if (sslPolicyErrors == SslPolicyErrors.None)
                    return true;
                HttpWebRequest request = sender as HttpWebRequest;
                return request != null && request.RequestUri != null && request.RequestUri.IsLoopback;
            };
            CustomerID = String.Empty;
        }

        #endregion

        #region Public Methods
        IList<InfluxDataFormat> IDataCollectorHelper<InfluxDataFormat>.Collect()
        {

            try
            {
                if (CommonHelpers.IsLMSConfigured())
                {
                    // Blocks on the async call; a non-success HTTP status yields null, and reading
                    // CustomerID on null then throws into the catch below.
                    LicenseInfoSummary licenseInfoSummary = GetGFCLicenseDetails().GetAwaiter().GetResult();
                    //If License Info is empty then we are not sending Customer details data
                    if (licenseInfoSummary.CustomerID != "-" && licenseInfoSummary.CustomerName != "-")
                    {
                        // Order matters: this call sets CustomerID, which InjectSiteSummary copies
                        // into every site record.
                        this.InjectLicenseInfo(licenseInfoSummary);
                        this.InjectSiteSummary(licenseInfoSummary);
                    }
                }
            }
            catch (Exception ex)
            {
                var errorMsg = "[MgtServerInfoDataCollector.Collect] Error occured while binding LMSInfoMonitor data.";
                PrilaRiaLogger.Instance.log.Error(errorMsg);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                throw ex;
            }

            return DataCollection;
        }
        #endregion

        #region Private Methods
        private async Task<LicenseInfoSummary> GetGFCLicenseDetails()
        {
            LicenseInfoSummary licenseInfoSummary = null;
            try
            {
                string sCommand =   "https://127.0.0.1/lms/api/v1/license";
                // A non-success status leaves the result null without throwing; network and JSON
                // errors are logged and rethrown.
                HttpResponseMessage response = await client.GetAsync(sCommand);
                if (response.IsSuccessStatusCode)
                {
                    licenseInfoSummary = JsonConvert.DeserializeObject<LicenseInfoSummary>(await response.Content.ReadAsStringAsync());
                }
	        }
            catch (System.Exception ex)
            {
                var errorMsg = "[MgtServerInfoDataCollector.GetGFCLicenseDetails] Error occured while getting license details from LicenseServer.";
                PrilaRiaLogger.Instance.log.Error(errorMsg);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                throw ex;
            }
            return licenseInfoSummary;
        }
        /// <summary>
        /// Method to collect the License information
        /// Counts the registered edges from the site summary and adds the license details converted into Influx Format
        /// </summary>
        /// <param name="licenseInfoSummary"></param>
        private bool InjectLicenseInfo(LicenseInfoSummary licenseInfoSummary)
        {
            PrilaRiaLogger.Instance.log.Information("[MgtServerInfoDataCollector.InjectLicenseInfo] License information injection execution started.");
            List<object> licenseSummaryList = new List<object>();
            try
            {
                // A null siteSummary throws here, and the error is logged and rethrown.
                List<LicenseInfoSummary.SiteSummary> siteSummaryList = licenseInfoSummary.siteSummary.ToList();
                // The role match is exact and case-sensitive. Example: sites with roles "edge",
                // "core" and "Edge" give RegisteredEdges 1, while EdgeCount is copied unchanged
                // from the summary.
                var result = siteSummaryList.Where(info => info.Role == "edge");
                LicenseInfo licenseInfo = new LicenseInfo
                {
                    CustomerID = licenseInfoSummary.CustomerID,
                    CustomerName = licenseInfoSummary.CustomerName,
                    LicenseExpiryDate = licenseInfoSummary.LicenseExpiryDate.ToString(),
                    EdgeCount = licenseInfoSummary.EdgeCount,
                    Comments = licenseInfoSummary.Comments,
                    RegisteredEdges = result.Count()
                };
                CustomerID = licenseInfoSummary.CustomerID;

                var t = typeof(LicenseInfo);
                InfluxDataFormat influxData = new InfluxDataFormat();
                influxData = DataBuilderHelper.ObjectBasedDataBuilder(t, licenseInfo, true);
                this.DataCollection.Add(influxData);
            }
            catch (Exception ex)
            {
                var errorMsg = "[MgtServerInfoDataCollector.InjectLicenseInfo] Error occured while sending License Information data.";
                PrilaRiaLogger.Instance.log.Error(errorMsg);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                throw ex;
            }
            return true;
        }
        private bool InjectSiteSummary(LicenseInfoSummary licenseInfoSummary)
        {

            PrilaRiaLogger.Instance.log.Information("[MgtServerInfoDataCollector.InjectSiteSummary] License site summary injection execution started.");
            List<object> siteSummaryList = new List<object>();
            try
            {
                // One record per site, each carrying the stored CustomerID. Null, empty or
                // whitespace-only values become "", e.g. a HostName of "  " is sent as "". An
                // exception on any site is logged and rethrown, leaving earlier site records
                // already appended.
                foreach (LicenseInfoSummary.SiteSummary siteSummaryInfo in licenseInfoSummary.siteSummary)
                {
                    SiteDetails curSiteInfo = new SiteDetails();
                    curSiteInfo.CustomerID = CustomerID;

                    if (string.IsNullOrWhiteSpace(siteSummaryInfo.HostName))
                        curSiteInfo.HostName = "";
                    else
                        curSiteInfo.HostName = siteSummaryInfo.HostName;

                    if (string.IsNullOrWhiteSpace(siteSummaryInfo.IPAddress))
                        curSiteInfo.IPAddress = "";
                    else
                        curSiteInfo.IPAddress = siteSummaryInfo.IPAddress;

                    if (string.IsNullOrWhiteSpace(siteSummaryInfo.Role))
                        curSiteInfo.Role = "";
                    else
                        curSiteInfo.Role = siteSummaryInfo.Role;

                    if (string.IsNullOrWhiteSpace(siteSummaryInfo.LastAccessTime))
                        curSiteInfo.LastAccessTime = "";
                    else
                        curSiteInfo.LastAccessTime = siteSummaryInfo.LastAccessTime;

                    var t = typeof(SiteDetails);
                    InfluxDataFormat influxData = new InfluxDataFormat();
                    influxData = DataBuilderHelper.ObjectBasedDataBuilder(t, curSiteInfo, false);
                    this.DataCollection.Add(influxData);
                }
            }
            catch (Exception ex)
            {
                var errorMsg = "[MgtServerInfoDataCollector.InjectSiteSummary] Error occured while sending License Site Details data.";
                PrilaRiaLogger.Instance.log.Error(errorMsg);
                PrilaRiaLogger.Instance.log.Error(ex.ToString());
                throw ex;
            }
            return true;
        }
        /// <summary>
        /// Method to look up the host IP address and provide the base URL
        /// </summary>
        /// <returns></returns>
        private static string GetBaseURL()
        {
            // The returned base is the fixed loopback address; the host lookup still runs first,
            // so a DNS failure or an empty address list throws before anything is returned.
            string validIpAddress = string.Empty;
            string ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();
            return "https://127.0.0.1/lms";
        }
        #endregion
        /// <summary>
        /// A single static HttpClient shared by all instances and used by GetGFCLicenseDetails for
        /// every request.
        /// </summary>
        static HttpClient client = new HttpClient();      
    }
}
