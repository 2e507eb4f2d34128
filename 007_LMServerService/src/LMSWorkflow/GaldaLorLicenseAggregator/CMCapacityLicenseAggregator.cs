/*
 * Works out a customer's license count from the capacity allocated to their Cloud Manager account.
 * Calculate first looks in the connection-info cache for a CMAccount record. It then seeds the
 * shared LicenseContext with the count and expiry from the cached license master. Next it posts
 * the account name to a capacity proxy and hands the JSON reply to
 * CalculateLicenseCountFromCapacity. A non-negative result replaces the seeded count and sets a
 * configurable short expiry; a failure leaves the seeded values. Control then passes to the next
 * aggregator in the chain.
 */
using LMServerService.LMSCacher;
using LMServerService.Logger;
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using LMServerService.Models;
using System.Configuration;

namespace LMServerService.LMSWorkflow.GaldaLorLicenseAggregator
{
    /**
     * Aggregator for calculating the licenses based on capacity from Cloud Manager
     * Responsible for querying the CM Proxy API and determine the svail capaciry in the CM accounts
     */
    class CMCapacityLicenseAggregator : ILicenseAggregator
    {
        /// <summary>
        /// Kept as a double so the division in the capacity calculation is floating-point before
        /// Math.Floor truncates it.
        /// </summary>
        private const double _capacityIndexPerLicenseInGB = 3072; //1 license for capacity index of 3072 GB
        /// <summary>
        /// Overwritten on each Calculate call with the account parsed from the CMAccount connection
        /// record.
        /// </summary>
        private LMServerService.Models.CloudManagerAccount accountInfo;
        /// <summary>
        /// Days until CM licenses expire when the CMLicenseExpiryInDays app setting is missing or
        /// blank.
        /// </summary>
        private const int _CMLicenseDefaultGrace = 7;

        /// <summary>
        /// Returns the license count for a capacity JSON reply, 0 when the reply does not qualify,
        /// or -1 on any parsing failure; Calculate treats -1 as a signal to keep the seeded count.
        /// </summary>
        private int CalculateLicenseCountFromCapacity(string licenseJson)
        {
            int rv = 0;
            try
            {
                dynamic capacityDetails = JsonConvert.DeserializeObject(licenseJson);
                // A reply with no units value, or no totalAllocatedCapacity object, makes this
                // line or the ToUpper check below throw, and the catch turns that into -1.
                string units = capacityDetails?.totalAllocatedCapacity.units;
                PrilaRiaLogger.Instance.log.Information("[CMCapacityLicenseAggregator] Units: {0}", units);
                // Units other than GB, compared case-insensitively through ToUpper, yield 0
                // licenses rather than an error.
                if (units.ToUpper() == "GB")
                {
                    int capacityIndex = Convert.ToInt32(capacityDetails?.totalAllocatedCapacity.capacity);
                    // Integer division sets a floor of 30720 GB: 30719 gives 29 and returns 0,
                    // while 30720 gives 30 and goes on.
                    if ((capacityIndex / 1024) >= 30)
                    {
                        // Worked example: 40000 GB gives 40000 / 3072 = 13.02, floored to 13
                        // licenses; 30720 GB gives exactly 10.
                        rv = (int)Math.Floor(capacityIndex / _capacityIndexPerLicenseInGB);
                    }
                }

            }
            catch(Exception capException)
            {
                PrilaRiaLogger.Instance.log.Error(capException, "[CMCapacityLicenseAggregator] Exception when calculating licenses from Capacity");
                if(capException.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(capException.InnerException, "[CMCapacityLicenseAggregator] Inner Exception");
                }
                // -1 tells Calculate the reply could not be read, so the license-master count
                // stays in place.
                rv = -1;
            }
            return rv;
        }
        /// <summary>
        /// Only runs when a CMAccount record exists and it is the only connection record. Like the
        /// other aggregators, it then passes the context on to the next aggregator.
        /// </summary>
        public override void Calculate(LicenseContext licContext)
        {

            int calculatedLicenses = 0;

            try
            {
                PrilaRiaLogger.Instance.log.Information("[CMCapacityLicenseAggregator] License aggregation request received. Checking if CM Account set.");
                //Check if CvO-CM is available as source
                CacheProvider connectionInfoCache = new CacheProvider("connectioninfoMaster");
                // Without a CMAccount record for this customer the aggregator only logs and
                // forwards.
                ConnectionInfoEntity cmInfoEntity = connectionInfoCache.GetSingle<ConnectionInfoEntity>(GaldaLorCloudHelperMgr.Instance.CloudHelper.CustomerId, "CMAccount");
                if (cmInfoEntity != null)
                {
                    if (connectionInfoCache.GetAll<ConnectionInfoEntity>().Count <= 1)
                    {
                        CacheProvider licenseCache = new CacheProvider("netapplicenseMaster");
                        LicenseMasterEntity licMaster = licenseCache.GetSingle<LicenseMasterEntity>(typeof(LicenseMasterEntity).Name, GaldaLorCloudHelperMgr.Instance.CloudHelper.CustomerId);

                        // The context is seeded from the license master first. If the proxy call
                        // returns a non-success status, or the reply parses to -1, the master's
                        // EdgeCount and expiry are what the chain sees. A missing master record
                        // makes these dereferences throw into the outer catch.
                        licContext.LicenseCount = licMaster.EdgeCount;
                        licContext.LicenseExpiryDate = licMaster.LicenseExpiryDate;

                        accountInfo = JsonConvert.DeserializeObject<LMServerService.Models.CloudManagerAccount>(cmInfoEntity.ResourceConnectionInfo);
                        PrilaRiaLogger.Instance.log.Information("[CMCapacityLicenseAggregator] Found account [{0}]. Querying for capacity details...", accountInfo.accountName);
                        string url = "https://capacity-proxy.example/api/GetCapacity?";
                        string parameters = "accountName=" + accountInfo.accountName;
                        // The account name travels both in the query string and as the request
                        // body, labelled as JSON.
                        HttpContent content = new StringContent(parameters, Encoding.UTF8, "application/json");
                        using (HttpClient client = new HttpClient())
                        {

                            // Blocking on .Result keeps Calculate synchronous; a transport failure
                            // surfaces as an AggregateException, whose InnerException the outer
                            // catch also logs.
                            HttpResponseMessage response = client.PostAsync(url + parameters, content).Result;
                            if (response.IsSuccessStatusCode)
                            {

                                var result = response.Content.ReadAsStringAsync().Result;
                                PrilaRiaLogger.Instance.log.Information("[CMCapacityLicenseAggregator] Capacity details: {0}", result);
                                calculatedLicenses = CalculateLicenseCountFromCapacity(result);
                                PrilaRiaLogger.Instance.log.Information("[CMCapacityLicenseAggregator] Calculated licenses from CM: [{0}]", calculatedLicenses);
                                // 0 is accepted and overwrites the master count, so an account
                                // under 30720 GB ends this step with zero licenses.
                                if (calculatedLicenses >= 0)
                                {
                                    licContext.LicenseCount = calculatedLicenses;
                                    licContext.SetLicenseSummary(GaldaLorLicenseSources.GALDALOR_CLOUDMANAGER_LICENSES, String.Format("[{0}] licenses found in CM_Capacity_API", calculatedLicenses));
                                    // An unset or blank setting gives 7 days, and a value of "14"
                                    // gives now plus 14 days. A non-numeric value throws into the
                                    // outer catch after the count and summary have already been
                                    // updated.
                                    int cm_license_expiry = string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["CMLicenseExpiryInDays"]) ? _CMLicenseDefaultGrace : Convert.ToInt32(ConfigurationManager.AppSettings["CMLicenseExpiryInDays"]);
                                    licContext.LicenseExpiryDate = DateTime.Now.AddDays(cm_license_expiry);
                                    PrilaRiaLogger.Instance.log.Information("[CMCapacityLicenseAggregator] Expiry Grace: {0} CM Licenses will expire on [{1}]", cm_license_expiry, licContext.LicenseExpiryDate);
                                }
                            }
                        }
                    }
                    else
                    {
                        PrilaRiaLogger.Instance.log.Error("[CMCapacityLicenseAggregator] Detected mutiple license sources. CM Capacity Licensing model is not compatible with other licenses sources. Skipping license calculation....");
                    }
                }
                else
                {
                    PrilaRiaLogger.Instance.log.Information("[CMCapacityLicenseAggregator] Cloud Manager Licenses not registered for licenses.");
                }
            }
            catch (Exception cmCapacityLicAggregatorException)
            {
                PrilaRiaLogger.Instance.log.Error(cmCapacityLicAggregatorException, "[CMCapacityLicenseAggregator] Exception occured when calulating CM Capacity licenses.");
                if (cmCapacityLicAggregatorException.InnerException != null)
                {
                    PrilaRiaLogger.Instance.log.Error(cmCapacityLicAggregatorException.InnerException, "[CMCapacityLicenseAggregator] Inner Exception");
                }
                // Errors are filed under the CM capacity source key, while a successful count
                // above is filed under the Cloud Manager key.
                licContext.SetLicenseSummary(GaldaLorLicenseSources.GALDALOR_CM_CAPACITY_LICENSES, "Error occured when fetching CM Capacity licenses. Refer to LMS logs for more details.");
            }

            // Runs after both success and a caught failure, so an error in this aggregator does
            // not stop the chain.
            if (_nextAggregator != null)
            {
                _nextAggregator.Calculate(licContext);
            }
        }
    }
}
